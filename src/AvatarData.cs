/*
 * Stores one avatar image reference tagged with a gender.
 */
using System;

public class AvatarData
{
  private string image = string.Empty;

  private GENDER gender = GENDER.NEUTRAL;

  public AvatarData()
  {
  }

  public string Image
  {
    get
    {
      return image;
    }
    set
    {
      image = value;
    }
  }

  public GENDER Gender
  {
    get
    {
      return gender;
    }
    set
    {
      gender = value;
    }
  }

  public string GenderStr
  {
    get
    {
      return gender.ToString();
    }
    set
    {
      // Only the exact lowercase values "male" and "female" match. Any other value becomes
      // NEUTRAL, including the getter's own output such as "MALE".
      if (value.Equals("male"))
        gender = GENDER.MALE;
      else if (value.Equals("female"))
        gender = GENDER.FEMALE;
      else
        gender = GENDER.NEUTRAL;
    }
  }
}
