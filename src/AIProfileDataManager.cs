/*
 * Holds one shared, lazily created instance that parses a JSON text resource into per-region
 * profile data and serves it by region key. On first access to Singleton the resource at
 * "Users/users_json" is loaded and each entry of its "locations" array becomes a UserRegionData
 * holding an age range and lists of first names, surnames, usernames and avatars. The CreateUser
 * overloads fill in "general" and GENDER.ALL for missing arguments and pass region and gender to
 * the UserData constructor. GetUserRegionData and GenderFromString are the lookup helpers.
 */
using System.Collections.Generic;
using UnityEngine;


public class AIProfileDataManager {

	static AIProfileDataManager _singleton;
	/// <summary>
	/// The first read creates the instance and parses the resource at once, so that call pays the
	/// full load cost and later reads reuse the result.
	/// </summary>
	public static AIProfileDataManager Singleton { 
		get { 
			if(_singleton == null){
				_singleton = new AIProfileDataManager();
				_singleton.LoadUserCreationData("Users/users_json");
			}
			return _singleton;
		}
	}
	
	private Dictionary<string,UserRegionData> regions = new Dictionary<string,UserRegionData>();
	
	public void LoadUserCreationData(string path){

		// Any earlier regions are dropped before reloading, so a second call replaces the data
		// rather than merging with it.
		regions.Clear();
		regions = new Dictionary<string, UserRegionData>();
		
		// Resources.Load returns null when no asset exists at the path, and the parse step then
		// throws on reading ta.text.
		TextAsset ta = Resources.Load<TextAsset>( path );
		ParseUsersFromJSON(ta);
	}

	
	private void ParseUsersFromJSON( TextAsset ta){
		JSONObject jobj = new JSONObject( ta.text , -2);

		// Every location is expected to have a "region" string and a "data" object with "min_age",
		// "max_age", "firstnames", "surnames", "usernames" and "avatars".
		List<JSONObject> locations = jobj.GetField("locations").list;
		foreach (JSONObject location in locations) {
			string region = location.GetField("region").str;

			JSONObject data = location.GetField("data");

			UserRegionData region_data = new UserRegionData();

			// The number is read as a float and the cast truncates it, so 17.9 becomes 17.
			region_data.MinAge = (int)data.GetField("min_age").n;
			region_data.MaxAge = (int)data.GetField("max_age").n;

			List<JSONObject> firstnames = data.GetField("firstnames").list;
			foreach (JSONObject obj in firstnames) {
				FirstNameData fnd = new FirstNameData();
				fnd.Name = obj.GetField("name").str;
				fnd.GenderStr = obj.GetField("gender").str;
				region_data.Firstnames.Add(fnd);
			}
			List<JSONObject> surnames = data.GetField("surnames").list;
			foreach (JSONObject obj in surnames) {
				SurNameData snd = new SurNameData();
				snd.Name = obj.GetField("name").str;
				region_data.Surnames.Add(snd);
			}

			List<JSONObject> usernames = data.GetField("usernames").list;
			foreach (JSONObject obj in usernames) {
				UserNameData und = new UserNameData();
				und.Name = obj.GetField("name").str;
				und.GenderStr = obj.GetField("gender").str;
				region_data.Usernames.Add(und);
			}
			List<JSONObject> avatars = data.GetField("avatars").list;
			foreach (JSONObject obj in avatars) {
				AvatarData ad = new AvatarData();
				ad.Image = obj.GetField("image").str;
				ad.GenderStr = obj.GetField("gender").str;
				region_data.Avatars.Add(ad);
			}

			// Dictionary.Add throws on a repeated key, so two locations with the same region name
			// stop the parse at the second one.
			regions.Add (region, region_data);
		}
	}
	
	public UserData CreateUser(){
		return CreateUser("general",GENDER.ALL);
	}
	
	public UserData CreateUser(string region){
		return CreateUser(region, GENDER.ALL);
	}
	
	public UserData CreateUser(GENDER gender){
		return CreateUser("general",gender);
	}
	
	public UserData CreateUser(string region, GENDER gender){
		return new UserData(region,gender);
	}

	/// <summary>
	/// A private constructor means instances only come from the Singleton getter.
	/// </summary>
	private AIProfileDataManager(){

	}

	/// <summary>
	/// An unknown region gives null rather than throwing.
	/// </summary>
	public UserRegionData GetUserRegionData(string r){
		if(!regions.ContainsKey(r))return null;
		return regions[r];
	}

	public GENDER GenderFromString( string s ){
		// Matching is exact and case-sensitive, so "Male", "all" or null all fall to OTHER.
		switch(s){
			case "male": 	return GENDER.MALE;
			case "female":	return GENDER.FEMALE;
			default: 		return GENDER.OTHER;
		}
	}
}
