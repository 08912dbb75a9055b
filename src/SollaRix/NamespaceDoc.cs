namespace SollaRix
{
	/// <summary>
	/// This namespace is used by the Abstraction layer for the tablet
	/// digitizers.
    /// </summary>
	class NamespaceDoc
	{
		//Don't instantiate
		public NamespaceDoc()
		{
		}

	}


}
