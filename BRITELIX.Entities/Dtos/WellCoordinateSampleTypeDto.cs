/*
 * Pairs a sample type id with one well's row and column.
 */
namespace BRITELIX.Entities.Dtos
{
  public class WellCoordinateSampleTypeDto
  {
    public int SampleTypeId { get; set; }
    public int WellRow { get; set; }
    public int WellCol { get; set; }
  }
}
