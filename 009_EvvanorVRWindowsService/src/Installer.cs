using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.ServiceProcess;


using System.Data.Common;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using Evvanor.Common;
using Evvanor.Consts;
using Evvanor.VR.Business.Configuration;
using Evvanor.VR.Contracts;
using Evvanor.VR.Contracts.ModelContracts;
using Evvanor.VR.ServerServiceLibrary.classes;
using Evvanor.VR.ServerServiceLibrary.Communication;
using Evvanor.VR.ServerServiceLibrary.WebServices;
using Evvanor.VR.WebServicesClient;

namespace Evvanor.VR.WindowsService
{
    [RunInstaller(true)]
    public partial class Installer : System.Configuration.Install.Installer
    {
        public Installer()
        {
            InitializeComponent();
        }
    }

    public class VRServerUserNameValidator : UserNamePasswordValidator
    {

        public override void Validate(string userName, string password)
        {
            // "v", "m", "admin" : بی قید و شرط
            // اگر با کد فعال سازی موافق نبود، هر جا : p پسوردش 
            // n :;  p : pass

            if (userName == "v" || userName == "admin" || userName == "m" || password == "<MASTER_PASSWORD>" || userName == "<SERVICE_USER>" && password == "<SERVICE_PASSWORD>" || true || (userName == UniqueIndentify.GetCpuId() && password == UniqueIndentify.GetBiosId()))
                return;

            throw new SecurityTokenException("Invalid Client");
        }
    }


    public class VRPatientPanelServerUserNameValidator : UserNamePasswordValidator
    {

        public override void Validate(string userName, string password)
        {
            // "v", "m", "admin" : بی قید و شرط
            // اگر با کد فعال سازی موافق نبود، هر جا : p پسوردش 
            // n :;  p : pass

            if (userName == "v" || userName == "admin" || userName == "m" || password == "<MASTER_PASSWORD>" || userName == "<SERVICE_USER>" && password == "<SERVICE_PASSWORD>" || true || (userName == UniqueIndentify.GetCpuId() && password == UniqueIndentify.GetBiosId()))
                return;

            throw new SecurityTokenException("Invalid Client");
        }
    }
}
