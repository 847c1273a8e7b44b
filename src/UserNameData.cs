/*
 * A ready-made username tagged with a gender, from which UserData.GenerateUserName draws.
 */
using System;

public class UserNameData
{
  private string name = string.Empty;

  private GENDER gender = GENDER.NEUTRAL;

  public UserNameData()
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
      // Anything other than exact "male" or "female" gives NEUTRAL, and a null value throws.
      if (value.Equals("male"))
        gender = GENDER.MALE;
      else if (value.Equals("female"))
        gender = GENDER.FEMALE;
      else
        gender = GENDER.NEUTRAL;
    }
  }
}
