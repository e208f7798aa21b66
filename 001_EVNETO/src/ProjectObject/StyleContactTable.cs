
/*
 * Holds a default file name and X and Y spacing; new instances start with an empty name and zero
 * spacing, and the copy constructor duplicates all three.
 */
namespace EVNETO.ProjectObject
{
  public class StyleContactTable 
  {
    public StyleContactTable()
    {
      DefaultFile = "";
      SpaceX = 0.0;
      SpaceY = 0.0;
    }

    public StyleContactTable(StyleContactTable style)
    {
      DefaultFile = style.DefaultFile;
      SpaceX = style.SpaceX;
      SpaceY = style.SpaceY;
    }

    public string DefaultFile { get; set; }

    public double SpaceX { get; set; }

    public double SpaceY { get; set; }
  }
}
