using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceProcess;
using System.Windows.Forms;
using SollaRix;

namespace SigToolESIDeviceGV
{
    /// <summary>
    /// Client proxy for the GemView device service
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class GemViewDeviceServiceClient : System.ServiceModel.ClientBase<IGemViewDeviceService>, IGemViewDeviceService
    {
        public GemViewDeviceServiceClient()
        {
        }

        public GemViewDeviceServiceClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        public GemViewDeviceServiceClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public GemViewDeviceServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public GemViewDeviceServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public string get_GemViewDeviceVID_PID()
        {
            return Channel.get_GemViewDeviceVID_PID();
        }

        // GemView service state: stopped/ started/ pending
        public ServiceControllerStatus get_GemViewServiceState()
        {
            return Channel.get_GemViewServiceState();
        }

        // to control GemView Service/ start/ stop
        public void set_GemViewServiceEnable(bool value)
        {
            Channel.set_GemViewServiceEnable(value);
        }

        public DisplayInfo GetGemViewDisplayInfo(int GemViewIndex)
        {
            return Channel.GetGemViewDisplayInfo(GemViewIndex);
        }
    }
}
