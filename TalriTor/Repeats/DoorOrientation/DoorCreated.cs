/*
 * Two door swing values with default numbering, SwingTop 0 and SwingDown 1.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using TalriTor.Common;

namespace TalriTor.DoorOrientation
{
  public enum DoorCreated
  {
    SwingTop,
    SwingDown
  }
}
