/*
 * Builds an HTML page from fixed formal texts (GDPR information, intended use and disclaimers)
 * whose element contents are translation keys rather than display text. The selected sections are
 * copied into a body, and the keys are collected from the serialized markup. They are looked up
 * for one language through a caller-supplied or default translator, then replaced in place with
 * HTML-encoded translations. The body is parsed back and appended after a UTF-8 head. No state is
 * kept between calls, and the XML template is reparsed each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Evvanor.Common.Utility
{
    public static class FormalTextsUtility
    {
        #region FormalTexts XML String
        /// <summary>
        /// Template for every section: each h1, h2, p and li holds a translation key instead of
        /// readable text, and the list type attributes are carried into the output unchanged. Keys
        /// must not contain '&lt;' or '&gt;', because keys are later found by splitting the
        /// serialized body on those characters.
        /// </summary>
        private const string formalTextsXML = @"<FormalTexts>
  <IntendedUse>
    <h1>intendedUse1_1Header</h1>
    <p>intendedUse1_2Introduction</p>
    <h2>intendedUse2_1FeaturesFunctions</h2>
    <p>intendedUse2_2FunctionsDescription</p>
    <h2>intendedUse3_1Evaluation</h2>
    <p>intendedUse3_2EvaluationDescription</p>
    <h2>intendedUse4_1Treatment</h2>
    <p>intendedUse4_2TreatmentDescription</p>
    <ul>
      <li type=""circle"">intendedUse4_3_1Musculoskeletal
        <ul>
          <li type=""disc"">intendedUse4_3_2RangeOfMotion</li>
          <li type=""disc"">intendedUse4_3_3Strength</li>
          <li type=""disc"">intendedUse4_3_4Endurance</li>
          <li type=""disc"">intendedUse4_3_5Fitness</li>
        </ul>
      </li>
      <li type=""circle"">intendedUse4_4_1Neurological
        <ul>
          <li type=""disc"">intendedUse4_4_2MovementQuality</li>
          <li type=""disc"">intendedUse4_4_3MovementAwareness</li>
          <li type=""disc"">intendedUse4_4_4Bilateral</li>
        </ul>
      </li>
      <li type=""circle""> intendedUse4_5_1BalanceAndEquilibrium
        <ul>
          <li type=""disc"">intendedUse4_5_2TrunkAndPostural</li>
          <li type=""disc"">intendedUse4_5_3Anticipatory</li>
          <li type=""disc"">intendedUse4_5_4AdequateReactions</li>
          <li type=""disc"">intendedUse4_5_5CrossingTheMidline</li>
        </ul>
      </li>
    </ul>
    <h2>intendedUse5_1Feedback</h2>
    <p>intendedUse5_2FeedbackDescription</p>
    <h2>intendedUse6_1Documentation</h2>
    <p>intendedUse6_2DocumentationDescription</p>
  </IntendedUse>
  <Disclaimers>
    <h1>disclaimers1_1Header</h1>
    <p>disclaimers1_2Introduction</p>
    <p>disclaimers1_3HomeUse</p>
    <p>disclaimers1_4GovernmentalRegulatories</p>
    <p>disclaimers1_5_1UseDeviceInTheCaseOf</p>
    <ul>
      <li type=""disc"">disclaimers1_5_2Cerebrovascular</li>
      <li type=""disc"">disclaimers1_5_3MultipleSclerosis</li>
      <li type=""disc"">disclaimers1_5_4CerebralPalsy</li>
      <li type=""disc"">disclaimers1_5_5ParkinsonsDisease</li>
      <li type=""disc"">disclaimers1_5_6BrainTumor</li>
      <li type=""disc"">disclaimers1_5_7SpinalCord</li>
      <li type=""disc"">disclaimers1_5_8TraumaticBrain</li>
      <li type=""disc"">disclaimers1_5_9MuscularAtrophy</li>
      <li type=""disc"">disclaimers1_5_10DeconditioningMuscleWeakness</li>
      <li type=""disc"">disclaimers1_5_11Endoprosthesis</li>
      <li type=""disc"">disclaimers1_5_12Vertebra</li>
      <li type=""disc"">disclaimers1_5_13LimbAmputations</li>
      <li type=""disc"">disclaimers1_5_14BalanceAndEquilibrium</li>
    </ul>
    <p>disclaimers1_6_1SystemPrecautions</p>
    <ul>
      <li type=""disc"">disclaimers1_6_2SevereOsteoporosis</li>
      <li type=""disc"">disclaimers1_6_3Contractures</li>
      <li type=""disc"">disclaimers1_6_4SkinLesions</li>
      <li type=""disc"">disclaimers1_6_5JointSubluxation</li>
      <li type=""disc"">disclaimers1_6_6Spasticity</li>
      <li type=""disc"">disclaimers1_6_7SpontaneousMovements</li>
      <li type=""disc"">disclaimers1_6_8PosturalInstability</li>
      <li type=""disc"">disclaimers1_6_9CardiacArythmia</li>
      <li type=""disc"">disclaimers1_6_10ConfusedPatients</li>
      <li type=""disc"">disclaimers1_6_11CognitiveDeficits</li>
      <li type=""disc"">disclaimers1_6_12IsolatedPatients</li>
      <li type=""disc"">disclaimers1_6_13VisualProblems</li>
    </ul>
    <p>disclaimers1_7_1ParticularContraindications</p>
    <ul>
      <li type=""disc"">disclaimers1_7_2Epileptic</li>
      <li type=""disc"">disclaimers1_7_3RetinalDisease</li>
      <li type=""disc"">disclaimers1_7_4BoneInstability</li>
      <li type=""disc"">disclaimers1_7_5Osteomyelitis</li>
      <li type=""disc"">disclaimers1_7_6BoneCancer</li>
      <li type=""disc"">disclaimers1_7_7Contractures</li>
      <li type=""disc"">disclaimers1_7_8OpenSkinLesions</li>
      <li type=""disc"">disclaimers1_7_9Pulmonary</li>
      <li type=""disc"">disclaimers1_7_10Spondylolisthesis</li>
    </ul>
    <p>disclaimers1_8AboutAboveList</p>
    <p>disclaimers1_9DecisionAboutTreatment</p>
  </Disclaimers>
  <GDPR>
    <h1>GDPRInformation_Header</h1>
    <p>GDPRInformation_Introduction</p>
    <ul>
      <li type=""disc"">GDPRInformation_1</li>
      <li type=""disc"">GDPRInformation_2</li>
      <li type=""disc"">GDPRInformation_3</li>
      <li type=""disc"">GDPRInformation_4</li>
      <li type=""disc"">GDPRInformation_5</li>
      <li type=""disc"">GDPRInformation_6</li>
      <li type=""disc"">GDPRInformation_7</li>
      <li type=""disc"">GDPRInformation_8</li>
    </ul>
  </GDPR>
</FormalTexts>";
        #endregion

        /// <summary>
        /// Parses the template on every read, so each caller gets its own independent tree and
        /// changes to it never reach later reads.
        /// </summary>
        public static XElement FormalTexts
        {
            get
            {
                return XElement.Parse(formalTextsXML);
            }
        }

        /// <summary>
        /// Returns the serialized html element for the chosen sections and translates the keys in
        /// one batch call of getText with the full key set and languageId. getText must return a
        /// translation for every key it receives, and a null getText falls back to the default
        /// translator.
        /// </summary>
        public static string GetGDPRIntendedUseDisclaimersWebPageString(bool gdpr, bool intendedUse, bool disclaimers, string languageId, Func<IEnumerable<string>, string, IDictionary<string, string>> getText)
        {
            return getWebPage(gdpr, intendedUse, disclaimers, languageId, getTextMulti: getText).ToString();
        }

        #region internal
        /// <summary>
        /// Adds head before body so the page serializes in html order. At most one translator needs
        /// to be given, and a single-key translator wins over a batch one when both are set.
        /// </summary>
        private static XElement getWebPage(bool gdpr, bool intendedUse, bool disclaimers, string languageId, Func<string, string, string> getTextSingle = default(Func<string, string, string>), Func<IEnumerable<string>, string, IDictionary<string, string>> getTextMulti = default(Func<IEnumerable<string>, string, IDictionary<string, string>>))
        {
            var resultPage = new XElement("html");
            AddHeadNode(resultPage);
            AddBodyNode(resultPage, getPhrasesFromFormalTexts(gdpr, intendedUse, disclaimers), languageId, getTextSingle, getTextMulti);
            return resultPage;
        }

        /// <summary>
        /// Sections are appended in the fixed order GDPR, intended use, disclaimers, whatever the
        /// order of the template. All flags false gives an empty list and so an empty body.
        /// Elements() takes only each section's direct children, so the section wrapper element
        /// itself is dropped.
        /// </summary>
        private static List<XElement> getPhrasesFromFormalTexts(bool gdpr, bool intendedUse, bool disclaimers)
        {
            var formalTexts = FormalTexts;
            var phrasesToWrite = new List<XElement>();

            if (gdpr)
            {
                phrasesToWrite.AddRange(formalTexts.Descendants("GDPR").Elements());
            }
            if (intendedUse)
            {
                phrasesToWrite.AddRange(formalTexts.Descendants("IntendedUse").Elements());
            }
            if (disclaimers)
            {
                phrasesToWrite.AddRange(formalTexts.Descendants("Disclaimers").Elements());
            }

            return phrasesToWrite;
        }

        private static void AddHeadNode(XElement resultPage)
        {
            var headNode = new XElement("head",
                new XElement("meta",
                    new XAttribute("charset", "utf-8")));
            resultPage.Add(headNode);
        }

        private static void AddBodyNode(XElement resultPage, List<XElement> phrasesToWrite, string languageId, Func<string, string, string> getTextSingle = default(Func<string, string, string>), Func<IEnumerable<string>, string, IDictionary<string, string>> getTextMulti = default(Func<IEnumerable<string>, string, IDictionary<string, string>>))
        {
            // Serializing the body turns the copied elements into one markup string, which is then
            // searched and edited as text rather than walked as a tree.
            var bodyString = new XElement("body", phrasesToWrite).ToString();
            // For example, '<li type="disc">disclaimers1_7_2Epileptic</li>' splits on '>' into
            // '<li type="disc"', 'disclaimers1_7_2Epileptic</li' and ''. Taking the part before
            // '<' of each leaves only the key, and attribute values inside tags are skipped. Trim
            // removes indentation and the leading space before
            // intendedUse4_5_1BalanceAndEquilibrium, and Distinct drops keys repeated across
            // sections.
            var expressions = bodyString.Split('>').Select(s => s.Split('<').First().Trim()).Where(s => !string.IsNullOrEmpty(s)).Distinct();
            IDictionary<string, string> translatedExpressions;
            // Translator priority is the single-key function, then the batch function, then the
            // default.
            if (getTextSingle != null)
            {
                translatedExpressions = GetTranslatedExpressions(expressions, getTextSingle, languageId);
            }
            else if (getTextMulti != null)
            {
                translatedExpressions = GetTranslatedExpressions(expressions, getTextMulti, languageId);
            }
            else
            {
                translatedExpressions = GetTranslatedExpressions(expressions, LanguageUtility.GetText, languageId);
            }

            foreach (var expression in expressions)
            {
                // Each key is replaced by plain string substitution, so the translation is
                // HTML-encoded to keep characters such as '<' or '&' from breaking the
                // XElement.Parse below. The dictionary must hold every collected key, or the
                // indexer throws.
                bodyString = bodyString.Replace(expression, System.Net.WebUtility.HtmlEncode(translatedExpressions[expression]));
            }
            resultPage.Add(XElement.Parse(bodyString));
        }

        /// <summary>
        /// Calls getText once per key. The keys are already distinct, so ToDictionary cannot hit a
        /// duplicate key.
        /// </summary>
        private static IDictionary<string, string> GetTranslatedExpressions(IEnumerable<string> expressions, Func<string, string, string> getText, string languageId)
        {
            return expressions.ToDictionary(expression => expression, expression => getText(expression, languageId));
        }
        /// <summary>
        /// Hands all keys to getText in one call and uses its dictionary as returned.
        /// </summary>
        private static IDictionary<string, string> GetTranslatedExpressions(IEnumerable<string> expressions, Func<IEnumerable<string>, string, IDictionary<string, string>> getText, string languageId)
        {
            return getText(expressions, languageId);
        }
        #endregion
    }
}
