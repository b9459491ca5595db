/*
 * Holds a named yes/no setting. When a name is given, it travels in the XML as a "type" attribute
 * and becomes part of Id. NameId falls back to the type name when no name is set, so equality,
 * copying and presets all use that effective name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.SharedLocal;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
  public class ParamBoolean : BaseParam
  {
    private bool _value;
    private string _nameId;

    public override string Id
    {
      get
      {
        // Joins type and name; an unnamed instance gives "BooleanBoolean".
        return Type.ToString() + NameId;
      }
    }

    public override bool IsParamEqual(IParam param)
    {
      ParamBoolean paramBoolean = param as ParamBoolean;
      if (paramBoolean.Value == Value && paramBoolean.NameId == NameId)
        return true;
      return false;
    }

    public override void AssignParamValues(IParam param)
    {
      ParamBoolean paramBoolean = param as ParamBoolean;
      Value = paramBoolean.Value;
      // Copies the effective NameId. An unnamed source therefore leaves this instance with an
      // explicit name equal to the type name, which Serialize then writes as a type attribute.
      _nameId = paramBoolean.NameId;
    }

    public override IParam Clone()
    {
      return new ParamBoolean()
      {
        Parent = Parent,
        Value = Value,
        _nameId = NameId
      };
    }

    public override ParamTypes Type
    {
      get
      {
        return ParamTypes.Boolean;
      }
    }

    public override ParamTileSize TileSize
    {
      get
      {
        return ParamTileSize.Width2Height1;
      }
    }

    public bool Value
    {
      get
      {
        return _value;
      }
      set
      {
        _value = value;
        RaisePropertyChanged("Value");
        RaisePropertyChanged("ValueString");
      }
    }

    public string ValueString
    {
      get
      {
        if (Value)
          return "yes";
        return "no";
      }
    }

    public override string NameId
    {
      get
      {
        if (!string.IsNullOrEmpty(_nameId))
          return _nameId;
        return Type.ToString();
      }
    }

    public override void Initialize(XElement xElement)
    {
      // Convert.ToBoolean accepts "true" or "false" in any letter case and throws FormatException
      // otherwise. The string cast on the attribute yields null when the attribute is absent.
      Value = Convert.ToBoolean(xElement.Value);
      _nameId = (string) xElement.Attribute("type");
    }

    public override XElement Serialize()
    {
      // XElement ignores null content, so the type attribute is left out whenever there is no
      // stored name.
      return new XElement(SerializationParamName, Value ? "true" : "false", string.IsNullOrEmpty(_nameId) ? null : new XAttribute("type", _nameId));
    }

    public override List<IParam> GetPresetOptions()
    {
      return new List<IParam>()
      {
        new ParamBoolean()
        {
          // Each preset takes this instance's effective name, so comparing it against this
          // instance checks only Value.
          Value = true,
          _nameId = NameId
        },
        new ParamBoolean()
        {
          Value = false,
          _nameId = NameId
        }
      };
    }
  }
}
