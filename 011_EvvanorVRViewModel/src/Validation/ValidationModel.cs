/*
 * Turns validation definitions into object trees for display and print-out. ValidationApp,
 * ValidationSet and ValidationCase form an app, sets, cases hierarchy in which every child keeps a
 * reference to its parent, and each of them can be read from an XElement or built from plain
 * values. CMValidator parses every file under a folder into a CMValidationPresenter, whose "set"
 * elements become CMValidationCase objects. Each case turns its input and output "value" elements
 * into VisualElement instances that hold either a decoded image or text.
 */
using Evvanor.Common.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evvanor.Common;
using System.Xml.Linq;
using System.Windows.Media.Imaging;

namespace Evvanor.VR.ViewModel
{
    public class ValidationApp
    {
        private string _appName;
        private string _id;
        private string _appLogoPath;
        private string _featuresToBeTested;
        private string _testingApproach;
        private string _criteria;
        private List<ValidationSet> _sets = new List<ValidationSet>();

        /// <summary>
        /// Needs child elements whose name attribute is exactly "Features to be tested", "Testing
        /// approach" and "Pass/Fail criteria"; First throws if any of them is missing. _id is
        /// assigned before the Set loop because each ValidationSet reads parent.Id to build its
        /// name. No logo path is read here, so HasLogo is false for apps made from XML.
        /// </summary>
        public ValidationApp(XElement xData)
        {
            _appName = (string)xData.Attribute("name");
            _id = (string)xData.Attribute("id");
            _featuresToBeTested = xData.Elements()
                .First(e => (string)e.Attribute("name") == "Features to be tested").Value;
            _testingApproach = xData.Elements().First(e => (string)e.Attribute("name") == "Testing approach").Value;
            _criteria = xData.Elements().First(e => (string)e.Attribute("name") == "Pass/Fail criteria").Value;

            foreach (XElement xSet in xData.Elements("Set"))
            {
                ValidationSet set = new ValidationSet(xSet, this);
                _sets.Add(set);
            }
        }

        /// <summary>
        /// Builds an app with no sets and fixed descriptive texts, where the feature text names the
        /// app: the name "Viewer" gives "The Viewer will be tested".
        /// </summary>
        public ValidationApp(string name, string id, string appLogoPath = null)
        {
            _appName = name;
            _id = id;
            _featuresToBeTested = $"The {name} will be tested";
            _testingApproach =
                $"all tests will be carried out by employees or partners of the Evvanor Processing company while maintaining the safety rules and ensuring the highest quality of conducted tests.";
            _criteria =
                $"to pass all the examined functions must work properly, if any function doesn't work properly, the test is failed.";
            _appLogoPath = appLogoPath;
        }

        public string AppName => _appName;

        /// <summary>
        /// True only when a non-empty logo path was passed to the second constructor.
        /// </summary>
        public bool HasLogo => !string.IsNullOrEmpty(AppLogoPath);

        public string AppLogoPath => _appLogoPath;

        public string Id => _id;

        public string FeaturesToBeTested => _featuresToBeTested;

        public string TestingApproach => _testingApproach;

        public string Criteria => _criteria;

        public List<ValidationSet> Sets => _sets;

        public override string ToString()
        {
            return $"{AppName}";
        }
    }


    public class ValidationSet
    {
        private string _name;
        private string _id;
        private ValidationApp _parent;

        private List<ValidationCase> _cases = new List<ValidationCase>();


        /// <summary>
        /// The name gets a prefix made from the app and set ids: app id "3", set id "2" and name
        /// "Login" give "APP3_F2 Login". Every "Case" child becomes a case that points back to this
        /// set.
        /// </summary>
        public ValidationSet(XElement xData, ValidationApp parent)
        {
            _id = (string)xData.Attribute("id");
            _name = $"APP{parent.Id}_F{_id} " + (string)xData.Attribute("name");
            _parent = parent;
            foreach (XElement xCase in xData.Elements("Case"))
            {
                ValidationCase validationCase = new ValidationCase(xCase, this);
                _cases.Add(validationCase);
            }
        }

        /// <summary>
        /// Uses the name as given, without the id prefix, and starts with no cases.
        /// </summary>
        public ValidationSet(string name, string id, ValidationApp parent)
        {
            _name = name;
            _id = id;
            _parent = parent;
        }

        public string Name => _name;

        public string Id => _id;

        public ValidationApp Parent => _parent;

        public List<ValidationCase> Cases => _cases;
    }

    public class ValidationCase
    {
        private string _id;
        private string _input;
        private string _expectedOutput;
        private ValidationSet _parent;
        private List<object> _supportElements;

        /// <summary>
        /// Input and expected output come from children named "Input" and "Expected output", and
        /// First throws when either is absent. SupportElements stays null for cases read from XML.
        /// </summary>
        public ValidationCase(XElement xData, ValidationSet parent)
        {
            _parent = parent;
            _id = (string)xData.Attribute("id");
            _input = xData.Elements().First(e => (string)e.Attribute("name") == "Input").Value;
            _expectedOutput = xData.Elements().First(e => (string)e.Attribute("name") == "Expected output").Value;
        }

        /// <summary>
        /// SupportElements always gets exactly one entry here, and that entry is null when
        /// inputSupport is omitted.
        /// </summary>
        public ValidationCase(string id, string input, string expectedOutput, ValidationSet parent, object inputSupport = null)
        {
            _id = id;
            _input = input;
            _expectedOutput = expectedOutput;
            _parent = parent;
            _supportElements = new List<object> { inputSupport };
        }

        public List<object> SupportElements
        {
            get
            {
                return _supportElements;
            }
            set
            {
                _supportElements = value;
            }
        }

        public string Id => _id;

        public string Input => _input;

        public string ExpectedOutput => _expectedOutput;

        public ValidationSet Parent => _parent;
    }


    public class CMValidator
    {
        private List<CMValidationPresenter> _presenters = new List<CMValidationPresenter>();

        /// <summary>
        /// Every file in the folder and its subfolders is read as text and parsed as one XML
        /// element, so any non-XML file makes XElement.Parse throw. When numberOfFiles is above 0,
        /// reading stops once the count exceeds it, so a value of 2 stops after the third file; 0
        /// reads every file.
        /// </summary>
        public CMValidator(string folderPath, int numberOfFiles = 0)
        {
            foreach (var file in Directory.EnumerateFiles(folderPath, "*.*", SearchOption.AllDirectories))
            {
                CMValidationPresenter presenter = new CMValidationPresenter(XElement.Parse(File.ReadAllText(file).Replace("encoding=\"utf-16\"", "")));
                _presenters.Add(presenter);

                if (numberOfFiles > 0 && _presenters.Count > numberOfFiles)
                    return;
            }
        }

        public List<CMValidationPresenter> Presenters
        {
            get
            {
                return _presenters;
            }
            set
            {
                _presenters = value;
            }
        }
    }

    public class CMValidationPresenter
    {
        private string _controlModeLogoPath;
        private int _controlModeId;
        private List<CMValidationCase> _cases = new List<CMValidationCase>();

        /// <summary>
        /// Expects a "controlMode" child with an integer id attribute, and the int conversion
        /// throws when that attribute is missing. The logo path is derived from the id, and every
        /// "set" element becomes a case linked back to this presenter.
        /// </summary>
        public CMValidationPresenter(XElement xValidationCM)
        {
            var xControlMode = xValidationCM.Element("controlMode");
            _controlModeId = (int)xControlMode.Attribute("id");
            _controlModeLogoPath = PathProvider.GetControlModeLogoPath(_controlModeId, Variants.PhotoshopPerSite);

            foreach (var xTestCase in xControlMode.Elements("set"))
            {
                CMValidationCase cmCase = new CMValidationCase(xTestCase, this);
                Cases.Add(cmCase);
            }
        }

        public int ControlModeId => _controlModeId;

        public string ControlModeLogoPath { get => _controlModeLogoPath; set => _controlModeLogoPath = value; }

        public List<CMValidationCase> Cases { get => _cases; set => _cases = value; }
    }

    public class CMValidationCase
    {
        private CMValidationPresenter _parent;

        private string _textInput;
        private string _textExpectedOutput;

        private List<VisualElement> _inputPictures = new List<VisualElement>();
        private List<VisualElement> _outputPictures = new List<VisualElement>();
        private List<TextElement> _outputValues = new List<TextElement>();

        /// <summary>
        /// Expects "input" and "output" children, and both text fields are read from the input
        /// element. Values of type "jpg" carry base64 image data and become image-only
        /// VisualElements. Values of type "string" become text-only ones. Both kinds go into the
        /// picture lists, and any other type is skipped.
        /// </summary>
        public CMValidationCase(XElement xValidationCase, CMValidationPresenter parent)
        {
            _parent = parent;
            var xInput = xValidationCase.Element("input");
            var xOutput = xValidationCase.Element("output");

            _textInput = (string)xInput.Element("textInput");
            _textExpectedOutput = (string)xInput.Element("textExpectedOutput");

            foreach (var xInputValue in xInput.Elements("value"))
            {
                string type = (string)xInputValue.Attribute("type");
                switch (type)
                {
                    case "jpg":
                        VisualElement picture = new VisualElement((string)xInputValue.Attribute("name"), (string)xInputValue, string.Empty);
                        _inputPictures.Add(picture);
                        break;
                    case "string":
                        VisualElement value = new VisualElement((string)xInputValue.Attribute("name"), string.Empty, (string)xInputValue);
                        _inputPictures.Add(value);
                        break;
                }
            }

            foreach (var xOutputValue in xOutput.Elements("value"))
            {
                string type = (string)xOutputValue.Attribute("type");
                switch (type)
                {
                    case "jpg":
                        VisualElement picture = new VisualElement((string)xOutputValue.Attribute("name"), (string)xOutputValue, string.Empty);
                        _outputPictures.Add(picture);
                        break;
                    case "string":
                        VisualElement value = new VisualElement((string)xOutputValue.Attribute("name"), string.Empty, (string)xOutputValue);
                        _outputPictures.Add(value);
                        break;
                }
            }
        }

        public CMValidationPresenter Parent => _parent;

        public string TextInput { get => _textInput; set => _textInput = value; }
        public string TextExpectedOutput { get => _textExpectedOutput; set => _textExpectedOutput = value; }
        public List<TextElement> OutputValues { get => _outputValues; set => _outputValues = value; }
        public List<VisualElement> OutputPictures { get => _outputPictures; set => _outputPictures = value; }
        public List<VisualElement> InputPictures { get => _inputPictures; set => _inputPictures = value; }


    }
    public class VisualElement
    {
        private string _name;
        private BitmapImage _image;
        private string _value;

        /// <summary>
        /// Only a non-empty base64 string is decoded, and Convert.FromBase64String throws on
        /// malformed input; otherwise Image stays null.
        /// </summary>
        public VisualElement(string name, string base64Data, string value)
        {
            if (!string.IsNullOrEmpty(base64Data))
            {
                byte[] decodeEncodedData = Convert.FromBase64String(base64Data);
                _image = ToImage(decodeEncodedData);
            }
            _name = name;
            _value = value;
        }

        /// <summary>
        /// OnLoad caching makes EndInit read the whole stream, which lets the using block dispose
        /// the MemoryStream before the image is used.
        /// </summary>
        public BitmapImage ToImage(byte[] array)
        {
            using (var ms = new System.IO.MemoryStream(array))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                return image;
            }
        }

        /// <summary>
        /// True whenever the value text is null or empty, which holds for every "jpg" element
        /// because those are built with string.Empty as their value.
        /// </summary>
        public bool HasImage => string.IsNullOrEmpty(_value);

        public string Name { get => _name; set => _name = value; }
        public BitmapImage Image { get => _image; set => _image = value; }
        public string Value { get => _value; set => _value = value; }

    }

    /// <summary>
    /// Plain name and value pair with no checks on either field.
    /// </summary>
    public class TextElement
    {
        private string _name;
        private string _value;

        public TextElement(string name, string value)
        {
            _name = name;
            _value = value;
        }

        public string Name { get => _name; set => _name = value; }
        public string Value { get => _value; set => _value = value; }
    }

    
}
