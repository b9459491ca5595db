/*
 * Holds a route shape chosen by a string id and maps that id to an image file path for display.
 * The id is stored as the XML element's text. Presets exist only for two parent ids, and the list
 * is empty otherwise.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Evvanor.VR.WebServicesClient.SharedLocal;

namespace Evvanor.VR.WebServicesClient.SharedLocal.Params
{
  public class ParamRouteShape : BaseParam
  {
    private string _routeShapeID;

    public override bool IsParamEqual(IParam param)
    {
      // Plain string equality, so "01" and "1" count as different shapes.
      if ((param as ParamRouteShape).RouteShapeID == RouteShapeID)
        return true;
      return false;
    }

    public override void AssignParamValues(IParam param)
    {
      ParamRouteShape paramRouteShape = param as ParamRouteShape;
      RouteShapeID = paramRouteShape.RouteShapeID;
    }

    public override IParam Clone()
    {
      return new ParamRouteShape()
      {
        Parent = Parent,
        RouteShapeID = RouteShapeID
      };
    }

    public override ParamTypes Type
    {
      get
      {
        return ParamTypes.RouteShape;
      }
    }

    public override ParamTileSize TileSize
    {
      get
      {
        return ParamTileSize.Width2Height2;
      }
    }

    public string RouteShape
    {
      get
      {
        // GetFullPath resolves against the process's current directory, so id "3" becomes the
        // absolute form of ../../Img/Others/RouteShapes/3.png relative to where the program runs.
        // Whether the file exists is not checked.
        return Path.GetFullPath("../../Img/Others/RouteShapes/" + RouteShapeID + ".png");
      }
    }

    public string RouteShapeID
    {
      get
      {
        return _routeShapeID;
      }
      set
      {
        _routeShapeID = value;
        // Only the derived path is announced; no notice is raised under the name RouteShapeID.
        RaisePropertyChanged("RouteShape");
      }
    }

    public override void Initialize(XElement xElement)
    {
      RouteShapeID = xElement.Value;
    }

    public override XElement Serialize()
    {
      return new XElement(SerializationParamName, RouteShapeID);
    }

    public override List<IParam> GetPresetOptions()
    {
      List<IParam> presets = new List<IParam>();
      // No Parent gives 0. Parent 114 gets ids "1" to "4", parent 165 gets "5" to "7", and any
      // other id returns an empty list.
      switch (Parent != null ? Parent.Id : 0)
      {
        case 114:
          presets.Add(new ParamRouteShape()
          {
            RouteShapeID = "1"
          });
          presets.Add(new ParamRouteShape()
          {
            RouteShapeID = "2"
          });
          presets.Add(new ParamRouteShape()
          {
            RouteShapeID = "3"
          });
          presets.Add(new ParamRouteShape()
          {
            RouteShapeID = "4"
          });
          break;
        case 165:
          presets.Add(new ParamRouteShape()
          {
            RouteShapeID = "5"
          });
          presets.Add(new ParamRouteShape()
          {
            RouteShapeID = "6"
          });
          presets.Add(new ParamRouteShape()
          {
            RouteShapeID = "7"
          });
          break;
      }
      return presets;
    }
  }
}
