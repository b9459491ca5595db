using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.SharedLocal;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
  public class ParamPercent : BaseParam
  {
    private int _value;
    private string _nameId;

    public override string Id
    {
      get
      {
        return Type.ToString() + NameId;
      }
    }

    public override bool IsParamEqual(IParam param)
    {
      ParamPercent paramPercent = param as ParamPercent;
      if (paramPercent.Value == Value && paramPercent.NameId == NameId)
        return true;
      return false;
    }

    public override void AssignParamValues(IParam param)
    {
      ParamPercent paramPercent = param as ParamPercent;
      Value = paramPercent.Value;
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
        if (!string.IsNullOrEmpty(_nameId))
          return _nameId;
        return Type.ToString();
      }
    }

    public override void Initialize(XElement xElement)
    {
      Value = Convert.ToInt16(xElement.Value);
      _nameId = (string) xElement.Attribute("type");
    }

    public override XElement Serialize()
    {
      return new XElement(SerializationParamName, Value, string.IsNullOrEmpty(_nameId) ? null : new XAttribute("type", _nameId));
    }

    public override List<IParam> GetPresetOptions()
    {
      List<IParam> iparamList = new List<IParam>();
      int num = Parent != null ? Parent.Id : 0;
      switch (NameId)
      {
        case "distanceToTargets":
          if (num == 141)
          {
            iparamList.Add(new ParamPercent()
            {
              Value = 75
            });
            iparamList.Add(new ParamPercent()
            {
              Value = 100
            });
            iparamList.Add(new ParamPercent()
            {
              Value = 125
            });
            break;
          }
          iparamList.Add(new ParamPercent()
          {
            Value = 50
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 75
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 100
          });
          break;
        case "radius":
          switch (num)
          {
            case 122:
              iparamList.Add(new ParamPercent()
              {
                Value = 25
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 50
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 75
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 100
              });
              break;
            case 126:
              iparamList.Add(new ParamPercent()
              {
                Value = 50
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 75
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 100
              });
              break;
            default:
              iparamList.Add(new ParamPercent()
              {
                Value = 50
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 75
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 100
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 125
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 150
              });
              break;
          }
          break;
        case "distanceBetweenCoins":
          iparamList.Add(new ParamPercent()
          {
            Value = 50
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 75
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 100
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 125
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 150
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 175
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 200
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 250
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 300
          });
          break;
        case "targetRadius":
          iparamList.Add(new ParamPercent()
          {
            Value = 25
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 50
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 75
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 100
          });
          break;
        case "reticleSize":
          if (num == 162)
          {
            iparamList.Add(new ParamPercent()
            {
              Value = 75
            });
            iparamList.Add(new ParamPercent()
            {
              Value = 100
            });
            iparamList.Add(new ParamPercent()
            {
              Value = 125
            });
            iparamList.Add(new ParamPercent()
            {
              Value = 150
            });
            break;
          }
          iparamList.Add(new ParamPercent()
          {
            Value = 50
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 75
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 100
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 125
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 150
          });
          break;
        case "radialVelocity":
        case "requiredForce":
          iparamList.Add(new ParamPercent()
          {
            Value = 50
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 75
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 100
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 125
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 150
          });
          break;
        case "neededTilt":
          iparamList.Add(new ParamPercent()
          {
            Value = 30
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 50
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 75
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 90
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 100
          });
          break;
        case "pendulumHeight":
        case "pendulumWidth":
          iparamList.Add(new ParamPercent()
          {
            Value = 25
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 50
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 75
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 100
          });
          break;
        case "enemiesSpeed":
          iparamList.Add(new ParamPercent()
          {
            Value = 50
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 100
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 150
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 200
          });
          break;
        case "gravityForce":
          if (num == 167)
          {
            iparamList.Add(new ParamPercent()
            {
              Value = 0
            });
            iparamList.Add(new ParamPercent()
            {
              Value = 100
            });
            break;
          }
          iparamList.Add(new ParamPercent()
          {
            Value = 75
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 100
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 125
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 150
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 175
          });
          break;
        case "weightOfTargets":
          iparamList.Add(new ParamPercent()
          {
            Value = 10
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 25
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 50
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 100
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 150
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 200
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 250
          });
          break;
        case "speedOfObjects":
          switch (num)
          {
            case 140:
              iparamList.Add(new ParamPercent()
              {
                Value = 50
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 75
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 90
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 100
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 110
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 120
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 130
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 140
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 150
              });
              break;
            case 163:
              iparamList.Add(new ParamPercent()
              {
                Value = 100
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 120
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 140
              });
              break;
            case 190:
              iparamList.Add(new ParamPercent()
              {
                Value = 50
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 100
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 150
              });
              break;
            default:
              iparamList.Add(new ParamPercent()
              {
                Value = 20
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 30
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 40
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 50
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 75
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 90
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 100
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 110
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 125
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 150
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 175
              });
              iparamList.Add(new ParamPercent()
              {
                Value = 200
              });
              break;
          }
          break;
        default:
          iparamList.Add(new ParamPercent()
          {
            Value = 50
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 75
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 90
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 100
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 110
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 125
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 150
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 175
          });
          iparamList.Add(new ParamPercent()
          {
            Value = 200
          });
          break;
      }
      foreach (ParamPercent paramPercent in iparamList)
        paramPercent._nameId = _nameId;
      return iparamList;
    }
  }
}
