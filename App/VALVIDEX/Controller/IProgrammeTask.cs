/*
 * Extends the item and date-time period contracts with a settable VBColor32 Colour.
 */
namespace VALVIDEX.Controller {
  public interface IProgrammeTask : IProgrammeItem, IDateTimePeriod {
    VBColor32 Colour { get; set; }
  }
}
