/*
 * Holds the per-region pools that UserData draws from: an age range plus lists of first names,
 * surnames, usernames and avatars.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserRegionData
{
  /// <summary>
  /// MinAge and MaxAge are both inclusive, and UserData rolls an age between them. Both default to
  /// 0.
  /// </summary>
  private int minAge;

  private int maxAge;

  private List<FirstNameData> firstnames=new List<FirstNameData>();

	private List<SurNameData> surnames=new List<SurNameData>();

	private List<UserNameData> usernames=new List<UserNameData>();

	private List<AvatarData> avatars=new List<AvatarData>();


	public UserRegionData(){
		firstnames=new List<FirstNameData>();
		surnames=new List<SurNameData>();
		usernames=new List<UserNameData>();
		avatars=new List<AvatarData>();
	}

	public int MinAge {
		get {
			return minAge;
		}
		set {
			minAge = value;
		}
	}

	public int MaxAge {
		get {
			return maxAge;
		}
		set {
			maxAge = value;
		}
	}

	/// <summary>
	/// The list itself is returned, so any caller can change its contents even though the property
	/// has no setter.
	/// </summary>
	public List<FirstNameData> Firstnames {
		get {
			return firstnames;
		}
	}

	public List<SurNameData> Surnames {
		get {
			return surnames;
		}
	}

	public List<UserNameData> Usernames {
		get {
			return usernames;
		}
	}

	public List<AvatarData> Avatars {
		get {
			return avatars;
		}
	}
}
