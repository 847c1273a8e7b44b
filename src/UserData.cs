/*
 * Builds a random user profile for a region, drawing age, first name, surname, avatar and username
 * from that region's UserRegionData pools. The constructor's picks run in order because each
 * gender-filtered pick uses the gender left by the one before. The username can be regenerated
 * later, and GetRandomNickname returns a display name without storing it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UserData
{
  private int age;

  private string region=string.Empty;

  private string firstname=string.Empty;

	private string surname= string.Empty;

	private string username= string.Empty;

	private string avatar=string.Empty;

	private GENDER gender=GENDER.NEUTRAL;

	public UserData(string r, GENDER g)
  {
    region = r;
    gender = g;
    // The int Range excludes its maximum, so the +1 makes MaxAge reachable: MinAge 18 and MaxAge
    // 30 give 18 to 30.
    age = UnityEngine.Random.Range(AIProfileDataManager.Singleton.GetUserRegionData(region).MinAge, AIProfileDataManager.Singleton.GetUserRegionData(region).MaxAge + 1);

    List<FirstNameData> list;
    // ALL takes the whole pool, while a specific gender also accepts NEUTRAL entries.
    if (g == GENDER.ALL)
    {
      list = AIProfileDataManager.Singleton.GetUserRegionData(region).Firstnames;
    }
    else
    {
      list = AIProfileDataManager.Singleton.GetUserRegionData(region).Firstnames.FindAll((value) =>
       {
         return value.Gender == gender || value.Gender == GENDER.NEUTRAL;
       });
    }
    if (list.Count > 0)
    {
      FirstNameData firstNameData = list[UnityEngine.Random.Range(0, list.Count)];
      firstname = firstNameData.Name;
      // With ALL, the profile adopts the picked name's gender, which may be NEUTRAL. An empty pool
      // leaves the name empty and the gender at ALL.
      if (gender == GENDER.ALL)
      {
        gender = firstNameData.Gender;
       }
    }

    List<SurNameData> sl = AIProfileDataManager.Singleton.GetUserRegionData(region).Surnames;
    if (sl.Count > 0)
    {
      surname = sl[UnityEngine.Random.Range(0, sl.Count)].Name;
    }

    List<AvatarData> alist;
    // This reads the gender possibly just taken from the name, so the avatar agrees with it. The
    // gender stays ALL if no first name was picked.
    if (gender == GENDER.ALL)
    {
      alist = AIProfileDataManager.Singleton.GetUserRegionData(region).Avatars;
    }
    else
    {
      alist = AIProfileDataManager.Singleton.GetUserRegionData(region).Avatars.FindAll((value) =>
       {
         return value.Gender == gender || value.Gender == GENDER.NEUTRAL;
       });
    }
    if (alist.Count > 0)
    {
      AvatarData AvatarData = alist[UnityEngine.Random.Range(0, alist.Count)];
      avatar = AvatarData.Image;
      if (gender == GENDER.ALL)
      {
        gender = AvatarData.Gender;
      }
    }

    GenerateUserName();
  }

	public string GenerateUserName ()
	{
		string user = string.Empty;
		// There is no ALL branch here, so a profile still at ALL only gets usernames tagged ALL or
		// NEUTRAL. With no match, an empty username is stored.
		List<UserNameData> usernames = AIProfileDataManager.Singleton.GetUserRegionData(region).Usernames.FindAll((value) => {
			return value.Gender == gender || value.Gender == GENDER.NEUTRAL;
		});
		if (usernames.Count > 0) {
			user = usernames [UnityEngine.Random.Range (0, usernames.Count)].Name;
		}

		username = user;
		return username;
	}

	public string GenerateUserNameFromName(){
		// Range(0,2) gives 0 or 1, so the space appears half the time. The switch then swaps
		// digits, appends 0 to 99, or in case 2 leaves the name unchanged.
		string username=firstname+((UnityEngine.Random.Range(0,2)!=0)?" ":string.Empty)+surname;
		switch (UnityEngine.Random.Range(0,3)){
		case 0:
			// Replace is case-sensitive: "Anna Oliver" with all three swaps becomes "Anna Ol1v3r",
			// and the capital O is untouched.
			if (UnityEngine.Random.Range (0, 2) == 0)
				username = username.Replace ("i", "1");
			if (UnityEngine.Random.Range (0, 2) == 0)
				username = username.Replace ("e", "3");
			if (UnityEngine.Random.Range (0, 2) == 0)
				username = username.Replace ("o", "0");
			break;
		case 1:
			username = username + UnityEngine.Random.Range (0, 100);
			break;
		}
		this.username = username;
		return this.username;
	}


	public string GenerateShortUserNameFromName(){
		// Math.Min keeps Substring in range for short names. "Christopher" and "Smith" give "Chri"
		// and "Smi", while "Al" stays "Al".
		string username=firstname.Substring(0,Math.Min(4, firstname.Length))+((UnityEngine.Random.Range(0,2)!=0)?" ":string.Empty)+surname.Substring(0, Math.Min(3, surname.Length));
		switch (UnityEngine.Random.Range(0,3)){
		case 0:
			if (UnityEngine.Random.Range (0, 2) == 0)
				username = username.Replace ("i", "1");
			if (UnityEngine.Random.Range (0, 2) == 0)
				username = username.Replace ("e", "3");
			if (UnityEngine.Random.Range (0, 2) == 0)
				username = username.Replace ("o", "0");
			break;
		case 1:
			username = username + UnityEngine.Random.Range (0, 100);
			break;
		}
		this.username = username;
		return this.username;
	}

	public string GetRandomNickname(){
		// Unlike the generators above, this result is not stored in the username field.
		string username = firstname + ((!Maybe()) ? " " : string.Empty) + surname;
		// The roll is 0 to 5: 0 swaps digits, 1 adds a number, 2 or 3 uses the first name alone, 4
		// the surname, and 5 the stored username.
		int names = UnityEngine.Random.Range (0, 6);
		switch (names) {
		case 0:
			if (Maybe())
				username = username.Replace ("i", "1");
			if (Maybe())
				username = username.Replace ("e", "3");
			if (Maybe())
				username = username.Replace ("o", "0");
			break;
		case 1:
			username = username + UnityEngine.Random.Range (0, 100);
			break;
		case 2:
		case 3:
			username = firstname;
			break;
		case 4:
			username = surname;
			break;
		case 5:
		case 6:
			username = this.username;
			break;
		}
		return username;
	}

	private bool Maybe(){
		return UnityEngine.Random.Range (0, 2) == 0;
	}
 
	public int Age {
		get {
			return age;
		}
		set {
			age = value;
		}
	}

	public string Region {
		get {
			return region;
		}
		set {
			region = value;
		}
	}

	public string Firstname {
		get {
			return firstname;
		}
		set { 
			firstname = value;
		}
	}

	public string Surname {
		get {
			return surname;
		}
		set { 
			surname = value;
		}
	}

	public string Username {
		get {
			return username;
		}
		set { 
			username = value;
		}
	}

  public string Avatar
  {
    get
    {
      return avatar;
    }
    set
    {
      avatar = value;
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
}
