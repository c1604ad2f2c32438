/*
 * Holds a well's row and column position with an optional id.
 */
namespace BRITELIX.Entities;

public class WellCoordinates
{
    public Guid? id { get; set; }
    public int row { get; set; }
    public int column { get; set; }
}
