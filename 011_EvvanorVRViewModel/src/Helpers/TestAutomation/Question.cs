/*
 * Wraps one Question element of a test-run XML as a bindable object. The constructor reads
 * DesignInputId, Input, ExpectedOutput and an optional Result/passed flag. Passed and IsActive
 * raise change notifications when set. SaveResultInFile writes the current verdict back: it finds
 * the matching question in the parent action's TestDetails and saves the whole document held
 * statically by TestPlayerViewModel to its opened path.
 */
using System.Xml.Linq;
using Evvanor.VR.ViewModel.Helpers.TestAutomation.Actions;
using GalaSoft.MvvmLight;
using System.Linq;
using Evvanor.VR.ViewModel.AppTherapist;

namespace Evvanor.VR.ViewModel.Helpers.TestAutomation
{
  public class Question : ObservableObject
  {
    private readonly ActionAskQuestion parent;

    public Question(XElement xQuestion, ActionAskQuestion parent)
    {
      this.parent = parent;

      DesignInputId = (string)xQuestion.Attribute("DesignInputId");
      Input = (string)xQuestion.Element("Input");
      ExpectedOutput = (string)xQuestion.Element("ExpectedOutput");
      this.xQuestion = xQuestion;

      // Passed becomes null when there is no Result element or no passed attribute. If the
      // attribute is not a valid boolean, the cast throws and the exception is swallowed, so
      // Passed keeps its field default of false.
      try
      {
        if (xQuestion.Element("Result") == null) { Passed = null; }
        else
        {
          var xResult = xQuestion.Element("Result").Attribute("passed");
          if (xResult != null)
            Passed = (bool)xResult;
          else
            Passed = null;
        }
      }
      catch (System.Exception) { }
    }

    /// <summary>
    /// Only the two fake instances below use this constructor. They have no parent action and no
    /// XML element behind them.
    /// </summary>
    private Question()
    {
    }

    static public Question FakeRealTime => new Question() { DesignInputId = "waat", Input = "Eat pizza", ExpectedOutput = "You are happy" };
    static public Question FakePost => new Question() { DesignInputId = "waat2", Input = "Look at the mirror after eating all those pizzas", ExpectedOutput = "You are fat, but still happy" };

    public string DesignInputId { get; private set; }
    public string ParentTestId { get; private set; }

    public string Input { get; private set; }
    public string ExpectedOutput { get; private set; }
    public XElement xQuestion { get; }

    private bool _isActive = true;
    public bool IsActive
    {
      get => _isActive;
      set
      {
        _isActive = value;
        RaisePropertyChanged("IsActive");
      }
    }

    private bool? passed = false;
    public bool? Passed
    {
      get => passed;
      set
      {
        passed = value;
        RaisePropertyChanged("Passed");
      }
    }

    public void SaveResultInFile()
    {
      var xDoc = TestPlayerViewModel.xTestRunLoaded;
      var path = TestPlayerViewModel.openedTestRunFilePath;

      // The node is matched on all three values together. Single throws if no question matches or
      // if several share the same id, input and expected output.
      var node = parent.Parent.TestDetails.Element("Context").Descendants("Question")
        .Single(e => (string)e.Attribute("DesignInputId") == DesignInputId &&
        e.Element("Input").Value == Input &&
        e.Element("ExpectedOutput").Value == ExpectedOutput);

      // The Result element is created on first save and reused afterwards, so repeated saves
      // overwrite the date and passed attributes instead of adding elements.
      var xResult = node.Element("Result");
      if (xResult == null)
      {
        xResult = new XElement("Result");
        node.Add(xResult);
      }

      // The "s" format gives local time as yyyy-MM-ddTHH:mm:ss. Setting passed to a null Passed
      // removes the attribute, which the constructor then reads back as null.
      xResult.SetAttributeValue("date", System.DateTime.Now.ToString("s"));
      xResult.SetAttributeValue("passed", Passed);

      xDoc.Save(path);
    }
  }
}
