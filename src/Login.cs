/*
 * Login scene whose forgot-password link loads Forgot_Password after the exit tween.
 */
using UnityEngine;

public class Login : BaseScene
{
	public void ForgotPasswordClick(){
		MoveOutAndInvoke ("ForgotPasswordClickTweenComplete");
	}

	void ForgotPasswordClickTweenComplete ()
	{
		BulldogAppManager.Singleton.LoadScene ("Forgot_Password");
	}
}
