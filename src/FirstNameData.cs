/*
 * A first name with the gender it suits. UserData offers entries marked NEUTRAL for any gender
 * when picking names.
 */
using System;

public class FirstNameData
{
  private string name = string.Empty;

  private GENDER gender = GENDER.NEUTRAL;

  public FirstNameData()
  {
  }

	public string Name {
		get {
			return name;
		}
		set {
			name = value;
		}
	}

	public GENDER Gender {
		get {
			return gender;
		}
		set {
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
      // The comparison is case-sensitive: only "male" and "female" map to their genders, and
      // everything else is NEUTRAL.
      if (value.Equals("male"))
        gender = GENDER.MALE;
      else if (value.Equals("female"))
        gender = GENDER.FEMALE;
      else
        gender = GENDER.NEUTRAL;
    }
  }
}
