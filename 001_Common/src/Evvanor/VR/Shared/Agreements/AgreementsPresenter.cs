using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Evvanor.Common;
using Evvanor.Common.Utility;

namespace Evvanor.VR.Shared.Agreements
{
    /// <summary>
    /// The agreements in force: the terms of use and the privacy policy registered in the InstanceFactory
    /// (InstanceFactoryElements.TermsOfUse, PrivacyPolicy), each at the Version its document's root names.
    /// The terms of use document lists its web page per language: &lt;Page Language="en"&gt;address&lt;/Page&gt;.
    /// </summary>
    public class AgreementsPresenter
    {
        public List<Agreement> Agreements
        {
            get
            {
                return new[] { InstanceFactoryElements.TermsOfUse, InstanceFactoryElements.PrivacyPolicy }
                    .Select(type => new { Type = type.ToString(), Document = InstanceFactory.GetInstance<XDocument>(type.ToString()) })
                    .Where(a => a.Document?.Root != null)
                    .Select(a => new Agreement { Type = a.Type, Version = (string)a.Document.Root.Attribute("Version") })
                    .ToList();
            }
        }

        /// <summary>
        /// The address of the terms of use in the language; the terms of use file when no page is given for it.
        /// </summary>
        public string GetTOCPage(string languageId)
        {
            var termsOfUse = InstanceFactory.GetInstance<XDocument>(InstanceFactoryElements.TermsOfUse.ToString());
            var page = termsOfUse?.Root?.Elements("Page").FirstOrDefault(p => (string)p.Attribute("Language") == languageId);
            return page?.Value ?? PathProvider.TermsOfUsePath;
        }
    }
}
