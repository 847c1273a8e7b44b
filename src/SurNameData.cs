/// <summary>
/// Holds one surname, which carries no gender and suits any user.
/// </summary>
public class SurNameData
{
  private string name = string.Empty;

  public SurNameData()
  {
  }

  public string Name
  {
    get
    {
      return name;
    }
    set
    {
      name = value;
    }
  }
}
