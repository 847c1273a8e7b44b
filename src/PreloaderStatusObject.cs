/*
 * Carries the title, text and two labelled button actions for a preloader status message, built
 * from explicit values or parsed from a JSON string. Parsing copies only the fields present in the
 * JSON, so absent text fields stay empty and absent actions keep the enum's default value.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreloaderStatusObject {

	public string Title = string.Empty;
	public string Text = string.Empty;
	public string PrimaryButtonText = string.Empty;
	public PreloaderStatus.ButtonAction PrimaryButtonAction;
	public string SecondaryButtonText = string.Empty;
	public PreloaderStatus.ButtonAction SecondaryButtonAction;

	public PreloaderStatusObject()
	{
	}

	/// <summary>
	/// Parses into a temporary object and copies each field across, so a missing JSON key leaves
	/// the same defaults as ParseFromJSON.
	/// </summary>
	public PreloaderStatusObject(string json)
	{
		PreloaderStatusObject statusObj = ParseFromJSON(json);
		this.Title = statusObj.Title;
		this.Text = statusObj.Text;
		this.PrimaryButtonText = statusObj.PrimaryButtonText;
		this.PrimaryButtonAction = statusObj.PrimaryButtonAction;
		this.SecondaryButtonText = statusObj.SecondaryButtonText;
		this.SecondaryButtonAction = statusObj.SecondaryButtonAction;
	}

	/// <summary>
	/// Only the secondary button is optional; it defaults to empty text and NONE.
	/// </summary>
	public PreloaderStatusObject (string title, string text, string primaryButtonText, PreloaderStatus.ButtonAction primaryButtonAction, string secondaryButtonText = "", PreloaderStatus.ButtonAction secondaryButtonAction = PreloaderStatus.ButtonAction.NONE)
	{
		this.Title = title;
		this.Text = text;
		this.PrimaryButtonText = primaryButtonText;
		this.PrimaryButtonAction = primaryButtonAction;
		this.SecondaryButtonText = secondaryButtonText;
		this.SecondaryButtonAction = secondaryButtonAction;
	}
	
	public static PreloaderStatusObject ParseFromJSON (string json)
	{	
		JSONObject jobj = new JSONObject(json);
		PreloaderStatusObject so = new PreloaderStatusObject();
		
		if (jobj.HasField("title")) 
			so.Title = jobj.GetField("title").str;
		if (jobj.HasField("text")) 
			so.Text = jobj.GetField("text").str;
		if (jobj.HasField("primary_button_text")) 
			so.PrimaryButtonText = jobj.GetField("primary_button_text").str;
		if (jobj.HasField("primary_button_action")) 
			so.PrimaryButtonAction = ParseButtonAction(jobj.GetField("primary_button_action").str);
		if (jobj.HasField("secondary_button_text")) 
			so.SecondaryButtonText = jobj.GetField("secondary_button_text").str;
		if (jobj.HasField("secondary_button_action")) 
			so.SecondaryButtonAction = ParseButtonAction(jobj.GetField("secondary_button_action").str);
		
		return so;
	}
	
	/// <summary>
	/// Matching is exact and case-sensitive. Anything else, including null, gives CONTINUE, so JSON
	/// never yields NONE; for example "Stay" gives CONTINUE.
	/// </summary>
	private static PreloaderStatus.ButtonAction ParseButtonAction (string value)
	{		
		if ("continue".Equals(value))
			return PreloaderStatus.ButtonAction.CONTINUE;
		if ("stay".Equals(value))
			return PreloaderStatus.ButtonAction.STAY;
		if ("update".Equals(value))
			return PreloaderStatus.ButtonAction.UPDATE;
		
		return PreloaderStatus.ButtonAction.CONTINUE;
	}
}
