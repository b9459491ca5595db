/*
 * Answers an XML challenge: the id attribute, read once in the constructor, picks one of four
 * arithmetic formulas over the arg1 and arg2 attributes. GetResponse returns the result as a
 * decimal string and returns an empty string for any other id. A missing id attribute makes the
 * constructor throw.
 */
using System;


namespace Evvanor.VR.ServerServiceLibrary {
    internal class SecurityManager
    {
        System.Xml.Linq.XElement x;
        int id;
        
        internal SecurityManager(System.Xml.Linq.XElement s)
        {
            x = s;
            id = (int)x.Attribute("id");
        }
        internal string GetResponse()
        {
            string result = "";
            switch(id)
            {
                case (1):
                    return puzzle1();
                case (2):
                    return puzzle2();
                case (3):
                    return puzzle3();
                case (4):
                    return puzzle4();
                default:
                    return result;

            }
        }

        string puzzle1()
        {
            // With arg1 = 0 and arg2 = 0: a = 23, b = 13, c = 23 * 17 + 71 + 13 = 475, so the
            // response is "475".
            int a = ((int)x.Attribute("arg1")) + 23;
            int b = ((int)x.Attribute("arg2"))+13;
            int c = (a * 17) + 71 + b;
            return c.ToString();
        }
        string puzzle2()
        {
            int a = ((int)x.Attribute("arg1")) + 9;
            int b = ((int)x.Attribute("arg2")) + 21;
            int c = ((b * 6) + 91 + a);
            return c.ToString();
        }
        string puzzle3()
        {
            string arg = (string)x.Attribute("arg1");
            string result = "";
            // Strings of 10 or fewer characters give an empty response; longer ones combine the
            // character codes at positions 0, 2 and 7.
            if (arg.Length > 10)
            {
                int a = arg[0] * 117;
                int b = arg[2] * 17;
                int c = arg[7] * 217;
                int sum = a+ b+ c;
                result = sum.ToString() + "233";
            }
            return result;
        }       
        
        string puzzle4()
        {
            int a = (int)x.Attribute("arg1") +9;
            int b = (int)x.Attribute("arg2") + 21;
            // With arg1 = 0 and arg2 = 0: a = 9, b = 21, c = 9 % 117 + (21 % 13) * 45 = 9 + 360 =
            // 369; in C#, negative inputs give negative remainders.
            int c = (a % 117) + (b % 13) * 45;
            return c.ToString();
        }
    }
}
