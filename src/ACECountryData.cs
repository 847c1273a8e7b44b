/// <summary>
/// Holds a lookup key and locale for ACECountry.SetData.
/// </summary>
public class ACECountryData 
{
	public string Key = string.Empty;
	public string Locale = string.Empty;
	public ACECountryData ( string key , string locale )
	{
		Key = key;
		Locale = locale;
	}
}
