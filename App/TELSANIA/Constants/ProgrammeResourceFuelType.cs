/*
 * Holds the three fuel type strings as constants, plus an Options array listing them in
 * declaration order.
 */
namespace TELSANIA.Constants {
  public static class ProgrammeResourceFuelType {
    public const string Petrol = "Petrol";
    public const string Diesel = "Diesel";
    public const string Gas = "Gas";
    public static readonly string[] Options = new string[] {
      Petrol,
      Diesel,
      Gas,
    };
  }
}
