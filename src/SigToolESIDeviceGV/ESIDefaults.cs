namespace SigToolESIDeviceGV
{
    /// <summary>
    /// Constant values for the default stuff
    /// </summary>
    internal struct ESIDefaults
    {
        /// <summary>
        /// specify the JPG xsize
        /// </summary>
        internal const short ImageXSize = 1000;
        /// <summary>
        /// specify the JPG ysize
        /// </summary>
        internal const short ImageYSize = 350;
        /// <summary>
        /// replcae the first parameter with the current path, the 2nd para with the unique id (with date info) third parameter {jpg, png, bmp}
        /// </summary>
        internal const string ImageFilePath = "{0}esi{1}.{2}";
        /// <summary>
        /// string format to build image file
        /// </summary>
        internal const string DateTimeformat = "yyyyMMdd_HHmmss_fff";
        /// <summary>
        /// Search pattern for the image files this tool writes; it matches names built from
        /// ImageFilePath and DateTimeformat only when the extension is jpg, so png or bmp files are
        /// not matched.
        /// </summary>
        internal const string ImageFilePattern = "esi*.jpg";

        /// <summary>
        /// Default Signature width and height for the GV stuff
        /// </summary>
        internal const int SignViewWidth = 500;
        /// <summary>
        /// Default Signature width and height for the GV stuff
        /// </summary>
        internal const int SignViewHeight = 150;
        /// <summary>
        /// Aspec ratio for siganture
        /// </summary>
        internal const float SignView_Row_Ratio = 1.5f;
        /// <summary>
        /// DisplayContentWidth_OCXViewWidth_Ratio
        /// </summary>
        internal const float DisplayContentWidth_OCXViewWidth_Ratio = 0.5f;
        /// <summary>
        /// SignatureImageBorderPercentage
        /// </summary>
        internal const float SignatureImageBorderPercentage = 0.1f; 


        /// <summary>
        /// OCX Value for no justification
        /// </summary>
        internal const short OCXJustfiy_NO = 0;
        /// <summary>
        /// OCX value for Center Justification
        /// </summary>
        internal const short OCXJustify_Center = 5;

    }
}
