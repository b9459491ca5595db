/*
 * Stores a deep copy of a protocol XML element, made with XElement's copy constructor. The integer
 * Id attribute is read once at construction, and a missing or non-numeric attribute makes the
 * constructor throw.
 */
using System;
using System.Xml.Linq;

namespace Evvanor.VR.Business.Sandbox
{
    public class SandboxProtocol : SandboxObjectContainer<XElement>
    {
        public int Id { get; }


        public SandboxProtocol(XElement protocol)
        {
            SetContent(protocol);
            Id = int.Parse(protocol.Attribute("Id").Value);
        }

        protected override XElement CopyObject(XElement objectToCopy)
        {
            return new XElement(objectToCopy);
        }
    }
}
