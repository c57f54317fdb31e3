/*
 * Holds a fault code and message; ToString gives, for code 4, "< Fault 4 (message) >".
 */
namespace HelpBurnerApplication.Publishing.Helpers
{
  public class Fault
  {
    public string FaultString;
    public int    FaultCode;

    public Fault() { }
    public override string ToString()
    {
      return "< Fault " + FaultCode.ToString() + " (" + 
        FaultString + ") >";
    }
  }
}
