/*
 * Holds a named integer percentage whose preset list depends on both its name and its parent's Id.
 * The name is kept in the XML as a "type" attribute and selects a case in GetPresetOptions. For
 * some names, the parent's Id then selects a narrower or shifted list. Id joins type and name, so
 * settings with different names stay distinct. Presets are built unnamed, and a final loop gives
 * them all this instance's stored name field.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.SharedLocal;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
  public class ParamPercent : BaseParam
  {
    private int _value;
    /// <summary>
    /// The optional name read from the XML "type" attribute. Null or empty means the type name is
    /// used instead.
    /// </summary>
    private string _nameId;

    public override string Id
    {
      get
      {
        // For the name "radius" this gives "Percentradius"; with no name it gives
        // "PercentPercent".
        return Type.ToString() + NameId;
      }
    }

    public override bool IsParamEqual(IParam param)
    {
      ParamPercent paramPercent = param as ParamPercent;
      // Compares effective names, so an unnamed instance equals one explicitly named "Percent"
      // that has the same Value.
      if (paramPercent.Value == Value && paramPercent.NameId == NameId)
        return true;
      return false;
    }

    public override void AssignParamValues(IParam param)
    {
      ParamPercent paramPercent = param as ParamPercent;
      Value = paramPercent.Value;
      // Stores the effective NameId, so copying from an unnamed source gives this instance an
      // explicit name that Serialize will then write.
      _nameId = paramPercent.NameId;
    }

    public override IParam Clone()
    {
      return new ParamPercent()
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
        return ParamTypes.Percent;
      }
    }

    public override ParamTileSize TileSize
    {
      get
      {
        return ParamTileSize.Width2Height1;
      }
    }

    /// <summary>
    /// No range check: any int, including negatives or values above 100, is kept.
    /// </summary>
    public int Value
    {
      get
      {
        return _value;
      }
      set
      {
        _value = value;
        RaisePropertyChanged("Value");
      }
    }

    public override string NameId
    {
      get
      {
        // An empty string counts as unnamed, the same test Serialize uses.
        if (!string.IsNullOrEmpty(_nameId))
          return _nameId;
        return Type.ToString();
      }
    }

    public override void Initialize(XElement xElement)
    {
      // Convert.ToInt16 limits loaded values to -32768..32767. It throws OverflowException outside
      // that range and FormatException on non-numeric text; the result then widens to int. A
      // missing "type" attribute casts to null and leaves the name unset.
      Value = Convert.ToInt16(xElement.Value);
      _nameId = (string) xElement.Attribute("type");
    }

    public override XElement Serialize()
    {
      // Value becomes the element text. XElement ignores null content, so unnamed instances get no
      // attribute.
      return new XElement(SerializationParamName, Value, string.IsNullOrEmpty(_nameId) ? null : new XAttribute("type", _nameId));
    }

    public override List<IParam> GetPresetOptions()
    {
      List<IParam> presets = new List<IParam>();
      // With no Parent the task id is 0, which matches no special case, so every name falls to its
      // general list.
      int taskId = Parent != null ? Parent.Id : 0;
      // An unnamed instance switches on "Percent", which reaches the default case.
      switch (NameId)
      {
        // Parent Id 141 shifts the list up to 75, 100, 125; the break inside the if skips the
        // general list of 50, 75, 100 that every other parent gets.
        case "distanceToTargets":
          if (taskId == 141)
          {
            presets.Add(new ParamPercent()
            {
              Value = 75
            });
            presets.Add(new ParamPercent()
            {
              Value = 100
            });
            presets.Add(new ParamPercent()
            {
              Value = 125
            });
            break;
          }
          presets.Add(new ParamPercent()
          {
            Value = 50
          });
          presets.Add(new ParamPercent()
          {
            Value = 75
          });
          presets.Add(new ParamPercent()
          {
            Value = 100
          });
          break;
        case "radius":
          // Parent 122 gets 25 to 100 in steps of 25, and parent 126 gets 50, 75, 100. All others
          // get the wider 50 to 150 list.
          switch (taskId)
          {
            case 122:
              presets.Add(new ParamPercent()
              {
                Value = 25
              });
              presets.Add(new ParamPercent()
              {
                Value = 50
              });
              presets.Add(new ParamPercent()
              {
                Value = 75
              });
              presets.Add(new ParamPercent()
              {
                Value = 100
              });
              break;
            case 126:
              presets.Add(new ParamPercent()
              {
                Value = 50
              });
              presets.Add(new ParamPercent()
              {
                Value = 75
              });
              presets.Add(new ParamPercent()
              {
                Value = 100
              });
              break;
            default:
              presets.Add(new ParamPercent()
              {
                Value = 50
              });
              presets.Add(new ParamPercent()
              {
                Value = 75
              });
              presets.Add(new ParamPercent()
              {
                Value = 100
              });
              presets.Add(new ParamPercent()
              {
                Value = 125
              });
              presets.Add(new ParamPercent()
              {
                Value = 150
              });
              break;
          }
          break;
        // Nine values from 50 to 300, independent of the parent; above 200 the step widens from 25
        // to 50.
        case "distanceBetweenCoins":
          presets.Add(new ParamPercent()
          {
            Value = 50
          });
          presets.Add(new ParamPercent()
          {
            Value = 75
          });
          presets.Add(new ParamPercent()
          {
            Value = 100
          });
          presets.Add(new ParamPercent()
          {
            Value = 125
          });
          presets.Add(new ParamPercent()
          {
            Value = 150
          });
          presets.Add(new ParamPercent()
          {
            Value = 175
          });
          presets.Add(new ParamPercent()
          {
            Value = 200
          });
          presets.Add(new ParamPercent()
          {
            Value = 250
          });
          presets.Add(new ParamPercent()
          {
            Value = 300
          });
          break;
        // Offers 25 to 100 in steps of 25, with no parent-specific variant.
        case "targetRadius":
          presets.Add(new ParamPercent()
          {
            Value = 25
          });
          presets.Add(new ParamPercent()
          {
            Value = 50
          });
          presets.Add(new ParamPercent()
          {
            Value = 75
          });
          presets.Add(new ParamPercent()
          {
            Value = 100
          });
          break;
        case "reticleSize":
          // Parent 162 drops the 50 entry, giving 75 to 150; others get 50 to 150.
          if (taskId == 162)
          {
            presets.Add(new ParamPercent()
            {
              Value = 75
            });
            presets.Add(new ParamPercent()
            {
              Value = 100
            });
            presets.Add(new ParamPercent()
            {
              Value = 125
            });
            presets.Add(new ParamPercent()
            {
              Value = 150
            });
            break;
          }
          presets.Add(new ParamPercent()
          {
            Value = 50
          });
          presets.Add(new ParamPercent()
          {
            Value = 75
          });
          presets.Add(new ParamPercent()
          {
            Value = 100
          });
          presets.Add(new ParamPercent()
          {
            Value = 125
          });
          presets.Add(new ParamPercent()
          {
            Value = 150
          });
          break;
        // Both names share one list, 50 to 150 in steps of 25.
        case "radialVelocity":
        case "requiredForce":
          presets.Add(new ParamPercent()
          {
            Value = 50
          });
          presets.Add(new ParamPercent()
          {
            Value = 75
          });
          presets.Add(new ParamPercent()
          {
            Value = 100
          });
          presets.Add(new ParamPercent()
          {
            Value = 125
          });
          presets.Add(new ParamPercent()
          {
            Value = 150
          });
          break;
        // Unevenly spaced values; 30 is the lowest offered for this name.
        case "neededTilt":
          presets.Add(new ParamPercent()
          {
            Value = 30
          });
          presets.Add(new ParamPercent()
          {
            Value = 50
          });
          presets.Add(new ParamPercent()
          {
            Value = 75
          });
          presets.Add(new ParamPercent()
          {
            Value = 90
          });
          presets.Add(new ParamPercent()
          {
            Value = 100
          });
          break;
        // Height and width share one list, 25 to 100.
        case "pendulumHeight":
        case "pendulumWidth":
          presets.Add(new ParamPercent()
          {
            Value = 25
          });
          presets.Add(new ParamPercent()
          {
            Value = 50
          });
          presets.Add(new ParamPercent()
          {
            Value = 75
          });
          presets.Add(new ParamPercent()
          {
            Value = 100
          });
          break;
        // Steps of 50 from half to double.
        case "enemiesSpeed":
          presets.Add(new ParamPercent()
          {
            Value = 50
          });
          presets.Add(new ParamPercent()
          {
            Value = 100
          });
          presets.Add(new ParamPercent()
          {
            Value = 150
          });
          presets.Add(new ParamPercent()
          {
            Value = 200
          });
          break;
        case "gravityForce":
          // Parent 167 gets only 0 and 100; others get 75 to 175 in steps of 25. For example, with
          // no Parent the id is 0, and the list is 75, 100, 125, 150, 175.
          if (taskId == 167)
          {
            presets.Add(new ParamPercent()
            {
              Value = 0
            });
            presets.Add(new ParamPercent()
            {
              Value = 100
            });
            break;
          }
          presets.Add(new ParamPercent()
          {
            Value = 75
          });
          presets.Add(new ParamPercent()
          {
            Value = 100
          });
          presets.Add(new ParamPercent()
          {
            Value = 125
          });
          presets.Add(new ParamPercent()
          {
            Value = 150
          });
          presets.Add(new ParamPercent()
          {
            Value = 175
          });
          break;
        // Seven values from 10 to 250, with the step growing from 15 to 50.
        case "weightOfTargets":
          presets.Add(new ParamPercent()
          {
            Value = 10
          });
          presets.Add(new ParamPercent()
          {
            Value = 25
          });
          presets.Add(new ParamPercent()
          {
            Value = 50
          });
          presets.Add(new ParamPercent()
          {
            Value = 100
          });
          presets.Add(new ParamPercent()
          {
            Value = 150
          });
          presets.Add(new ParamPercent()
          {
            Value = 200
          });
          presets.Add(new ParamPercent()
          {
            Value = 250
          });
          break;
        case "speedOfObjects":
          // Parent 140 gets nine values from 50 to 150, parent 163 gets 100, 120, 140, and parent
          // 190 gets 50, 100, 150. All others get twelve values from 20 to 200.
          switch (taskId)
          {
            case 140:
              presets.Add(new ParamPercent()
              {
                Value = 50
              });
              presets.Add(new ParamPercent()
              {
                Value = 75
              });
              presets.Add(new ParamPercent()
              {
                Value = 90
              });
              presets.Add(new ParamPercent()
              {
                Value = 100
              });
              presets.Add(new ParamPercent()
              {
                Value = 110
              });
              presets.Add(new ParamPercent()
              {
                Value = 120
              });
              presets.Add(new ParamPercent()
              {
                Value = 130
              });
              presets.Add(new ParamPercent()
              {
                Value = 140
              });
              presets.Add(new ParamPercent()
              {
                Value = 150
              });
              break;
            case 163:
              presets.Add(new ParamPercent()
              {
                Value = 100
              });
              presets.Add(new ParamPercent()
              {
                Value = 120
              });
              presets.Add(new ParamPercent()
              {
                Value = 140
              });
              break;
            case 190:
              presets.Add(new ParamPercent()
              {
                Value = 50
              });
              presets.Add(new ParamPercent()
              {
                Value = 100
              });
              presets.Add(new ParamPercent()
              {
                Value = 150
              });
              break;
            default:
              presets.Add(new ParamPercent()
              {
                Value = 20
              });
              presets.Add(new ParamPercent()
              {
                Value = 30
              });
              presets.Add(new ParamPercent()
              {
                Value = 40
              });
              presets.Add(new ParamPercent()
              {
                Value = 50
              });
              presets.Add(new ParamPercent()
              {
                Value = 75
              });
              presets.Add(new ParamPercent()
              {
                Value = 90
              });
              presets.Add(new ParamPercent()
              {
                Value = 100
              });
              presets.Add(new ParamPercent()
              {
                Value = 110
              });
              presets.Add(new ParamPercent()
              {
                Value = 125
              });
              presets.Add(new ParamPercent()
              {
                Value = 150
              });
              presets.Add(new ParamPercent()
              {
                Value = 175
              });
              presets.Add(new ParamPercent()
              {
                Value = 200
              });
              break;
          }
          break;
        // Any name not listed above, including an unnamed instance's "Percent", gets nine values
        // from 50 to 200.
        default:
          presets.Add(new ParamPercent()
          {
            Value = 50
          });
          presets.Add(new ParamPercent()
          {
            Value = 75
          });
          presets.Add(new ParamPercent()
          {
            Value = 90
          });
          presets.Add(new ParamPercent()
          {
            Value = 100
          });
          presets.Add(new ParamPercent()
          {
            Value = 110
          });
          presets.Add(new ParamPercent()
          {
            Value = 125
          });
          presets.Add(new ParamPercent()
          {
            Value = 150
          });
          presets.Add(new ParamPercent()
          {
            Value = 175
          });
          presets.Add(new ParamPercent()
          {
            Value = 200
          });
          break;
      }
      // Copies the raw field rather than NameId. Presets of an unnamed instance therefore stay
      // unnamed and fall back to "Percent" the same way, while a named instance's presets carry
      // its name into Id and IsParamEqual. Presets get no Parent.
      foreach (ParamPercent paramPercent in presets)
        paramPercent._nameId = _nameId;
      return presets;
    }
  }
}
