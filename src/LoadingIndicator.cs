/*
 * Draws a spinning texture through IMGUI while on is set. Show and Hide only toggle that flag and
 * store an offset, and OnGUI rebuilds the rotation and position each frame.
 */
using UnityEngine;

public class LoadingIndicator : MonoBehaviour
{
	public bool on;	
	Quaternion quat = Quaternion.identity;
	Matrix4x4 matrix = Matrix4x4.identity;
	
	public float speedFactor = 200;

		
	public Texture2D loadingIndicatorTex;
	Rect texRect = new Rect(0,0,32,32);
	
	Vector2 offset = Vector2.zero;


	void Start()
	{
		// The size is taken from the inspector texture before that texture is replaced by the
		// same-named copy in the resolution folder.
		texRect.width = loadingIndicatorTex.width;
		texRect.height = loadingIndicatorTex.height;
		
		loadingIndicatorTex = Resources.Load(ScreenCtrl.instance.ResourcePath + loadingIndicatorTex.name, typeof(Texture2D)) as Texture2D;		
	}

	public void Show()
	{
		Show(Vector2.zero);
	}

	public void Show(Vector2 pos)
	{
		offset = pos;
		on = true;
	}
	
	public void Hide()
	{
		on = false;
	}

	
	void OnGUI()
	{	
		if (!Zalritor.phpLogin.logged)
			return;
		if (on)
		{		
			// Spins at speedFactor degrees per second, 200 by default.
			quat.eulerAngles = new Vector3(0,0,Time.time*speedFactor);
			matrix = Matrix4x4.TRS(ScreenCtrl.instance.matrixCenter - new Vector3(Screen.width * 0.5f,Screen.height * 0.5f,0) + new Vector3(offset.x,offset.y,0) * ScreenCtrl.instance.ScaleFactor, quat, Vector3.one);
			
			GUI.matrix = matrix;

			GUI.DrawTexture(ScreenCtrl.instance.ScaledRectCenter(texRect),loadingIndicatorTex);
		}
	}
}
