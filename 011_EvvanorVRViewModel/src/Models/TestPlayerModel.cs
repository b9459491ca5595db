/*
 * Builds a tree of test categories from an XML test-run element for a test player. Every child
 * element not named "Test" becomes a subcategory, built recursively by the same constructor. A
 * category with no subcategories reads its own "Test" children. A parent's test list is the
 * flattened union of its subcategories' lists. Fake and FakeRootCategory supply a small fixed tree
 * for design-time use.
 */
using Evvanor.VR.ViewModel.Helpers.TestAutomation;
using Evvanor.VR.ViewModel.Helpers.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvanor.VR.ViewModel.Models
{
    public class TestPlayerModel
    {
        public IPlayerTestCategory RootCategory { get; private set; }
        public static TestPlayerModel Fake()
        {
            return new TestPlayerModel()
            {
                RootCategory = PlayerTestCategory.FakeRootCategory
            };
        }

        public TestPlayerModel(XElement testRun)
        {
            RootCategory = new PlayerTestCategory(testRun);
        }

        public TestPlayerModel()
        {
            //Empty constructor for design view
        }
    }

    public class PlayerTestCategory : IPlayerTestCategory
    {
        private const string IDNodeName = "id";
        private const string TTName = "Name";
        private const string TTDetails = "Id";

        public string Name { get; private set; }
        public List<IPlayerTestCategory> Subcategories { get; private set; }
        public List<Test> Tests { get; private set; }
        public PlayerTestCategory(XElement xCategory)
        {
            // The display name comes from the "Name" attribute first, then the lowercase "id"
            // attribute, then the element's local name; XML attribute names are case-sensitive, so
            // "id" and "Id" are separate attributes.
            Name = xCategory.Attribute(IDNodeName)?.Value ?? xCategory.Name.LocalName;
            Name = xCategory.Attribute(TTName)?.Value ?? Name;

            // The "Id" attribute is appended in brackets. For example, <Suite id="a" Name="b"
            // Id="7"> gives "b (7)", and <Suite id="a"> gives "a".
            if (xCategory.Attribute(TTDetails) != null)
            {
                Name += $" ({xCategory.Attribute(TTDetails).Value})";
            }
            
            // Recursion depth follows the XML nesting; each non-"Test" child becomes a subcategory
            // even if it holds no tests.
            Subcategories = new List<IPlayerTestCategory>(xCategory.Elements()
                .Where(xElem => xElem.Name.LocalName != "Test")
                .Select((XElement xCategoryChild) =>
                {
                    return new PlayerTestCategory(xCategoryChild);
                }));
            // When a category has subcategories, its own direct "Test" children are ignored. For
            // example, a root with categories A (2 tests) and B (3 tests) reports 5 tests, each
            // object shared with its subcategory.
            Tests = Subcategories.Any()
                ? new List<Test>(Subcategories.SelectMany((IPlayerTestCategory cat) => cat.Tests))
                : new List<Test>(xCategory.Elements("Test")
                .Select((XElement xTest) =>
                {
                    return new Test(xTest);
                }));

        }

        private PlayerTestCategory()
        {
            //Empty constructor for fake categories
        }

        /// <summary>
        /// A new tree is built on every read, so changes made to one returned instance do not carry
        /// over to the next read.
        /// </summary>
        public static PlayerTestCategory FakeRootCategory
        {
            get
            {
                return new PlayerTestCategory()
                {
                    Name = "ROOT",
                    Tests = new List<Test>(),
                    Subcategories = new List<IPlayerTestCategory>()
                    {
                        new PlayerTestCategory()
                        {
                            Name = "KINECT",
                            Subcategories = new List<IPlayerTestCategory>(),
                            Tests = new List<Test>(),
                        },
                        new PlayerTestCategory()
                        {
                            Name = "ALFA",
                            Subcategories = new List<IPlayerTestCategory>(),
                            Tests = new List<Test>()
                            {
                                Test.Fake1,
                                Test.Fake2
                            },
                        }
                    }
                };

            }
        }
        /// <summary>
        /// Counts only tests whose Passed equals true; any other value is not counted as passed.
        /// </summary>
        public int PassedTestsAmount => Tests.Count(test => test.Passed == true);
        public int AllTestsAmount => Tests.Count;
        public override string ToString()
        {
            return $"CATEGORY_{Name}";
        }
    }
}
