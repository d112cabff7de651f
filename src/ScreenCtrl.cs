using UnityEngine;

public class ScreenCtrl : MonoBehaviour
{
	/// <summary>
	/// dpi, screenWidth, resourcePath and scaleFactor are indexed in parallel by currentLevel and
	/// must have equal lengths.
	/// </summary>
	public float[] dpi = {0,210}; //Dots per inch that you want need the @1X = News.  @2X = xhdpi for Android.  iPhone 4/ipod/etc should report as 326dpi
	public int[] screenWidth={480,960}; //This is just here for diagnostic purposes. 480 is the screen width of 3.5" iPhone/iPod.  960 is a 4" retina screen.
	public string[] resourcePath={"100percent/","200percent/"}; //these are the actual resource paths for @1X and @2X
	public float[] scaleFactor={1,2};
	
	public int currentLevel; //the currentLevel that we are running at.

	public bool centerMatrixOnScreen = true; //should the local (0,0) of our matrix be in the center of the current screen?

	public Matrix4x4 matrix = Matrix4x4.identity;  //repeatedly calculating the below transform is expensive so we just calculate it if something changes
	/// <summary>
	/// Starts at -1 so that a default angle of 0 still builds the matrix on the first Update.
	/// </summary>
	private float prevMatrixAngle = -1;
	public float matrixAngle;
	private Vector3 prevMatrixCenter;
	public Vector3 matrixCenter = Vector3.zero; //Center of our transform.  This is not offset by the scale of the transform, but by the overall object scale directly.  In pixels!
	public Vector3 matrixCenterOffset = Vector3.zero;
	private Vector3 prevMatrixCenterOffset;
	private Vector3 prevMatrixScale;
	public Vector3 matrixScale = Vector3.one;
	private Quaternion quat = Quaternion.identity;
	private Vector3 matpos;

	//THESE are the primary functions for our users
	
    public void Awake()
	{	
		
		// Picks the last level whose threshold the screen dpi exceeds, so dpi must be ascending.
		// With 326 dpi the level is 1; with 160 dpi it is 0. An unknown dpi of 0 keeps level 0.
		if (Screen.dpi > 1)
		{
			for (int i = 0; i < dpi.Length; i++)
			{
				if (Screen.dpi > dpi[i])
				{
					currentLevel = i;
				}
			}
		}
	}
	
	public float ScaleFactor
	{
		get
		{
			return scaleFactor[currentLevel];
		}
	}
	
	public string ResourcePath
	{
		get
		{
			return resourcePath[currentLevel];
		}
	}
	
	public Rect ScaledRect(float x, float y, float width, float height)
	{			
		return ScaledRect(new Rect(x,y,width,height));
	}
	
	
	public Rect ScaledRect(Rect baseRect)
	{			
		baseRect.x *= ScaleFactor;
		baseRect.y *= ScaleFactor;
		baseRect.width *= ScaleFactor;		
		baseRect.height *= ScaleFactor;
		
		return baseRect;
	}
	

	//Do not use these Scale*Rect functions if your rectangle is being modded by an existing non-scale function.	
	public Rect ScaledRectTopLeft(float xDistanceFromCorner, float yDistanceFromCorner, float width, float height)
	{			
		return ScaledRectTopLeft(new Rect(xDistanceFromCorner,yDistanceFromCorner,width,height));
	}
	
	
	public Rect ScaledRectTopLeft(Rect baseRect)
	{			
		// matrixCenter is subtracted because GUI.matrix translates by it. With a 960 px width
		// (centre 480), x = 10 and scale 2, x = -460, which is drawn at 20.
		baseRect.x = -matrixCenter.x + (baseRect.x) * ScaleFactor;
		baseRect.y = -matrixCenter.y + (baseRect.y) * ScaleFactor;		
		baseRect.width *= ScaleFactor;
		baseRect.height *= ScaleFactor;
		
		return baseRect;
	}
	
	public Rect ScaledRectTopRight(float xDistanceFromCorner, float yDistanceFromCorner, float width, float height)
	{			
		return ScaledRectTopRight(new Rect(xDistanceFromCorner,yDistanceFromCorner,width,height));
	}
	
	public Rect ScaledRectTopRight(Rect baseRect)
	{			
		// Measures from the right edge. With a 960 px width (centre 480), x = 5, width 200 and
		// scale 1, x = 960 - 480 - 205 = 275.
		baseRect.x = Screen.width - matrixCenter.x - (baseRect.x + baseRect.width) * ScaleFactor;
		baseRect.y = -matrixCenter.y + (baseRect.y) * ScaleFactor;		
		baseRect.width *= ScaleFactor;
		baseRect.height *= ScaleFactor;
		
		return baseRect;
	}
	
	public Rect ScaledRectBottomLeft(float xDistanceFromCorner, float yDistanceFromCorner, float width, float height)
	{			
		return ScaledRectBottomLeft(new Rect(xDistanceFromCorner,yDistanceFromCorner,width,height));
	}
	
	public Rect ScaledRectBottomLeft(Rect baseRect)
	{			
		baseRect.x = -matrixCenter.x + (baseRect.x) * ScaleFactor;
		baseRect.y = Screen.height - matrixCenter.y - (baseRect.y + baseRect.height) * ScaleFactor;		
		baseRect.width *= ScaleFactor;
		baseRect.height *= ScaleFactor;
		
		return baseRect;
	}	

	
	public Rect ScaledRectBottomRight(float xDistanceFromCorner, float yDistanceFromCorner, float width, float height)
	{			
		return ScaledRectBottomRight(new Rect(xDistanceFromCorner,yDistanceFromCorner,width,height));
	}
	
	
	public Rect ScaledRectBottomRight(Rect baseRect)
	{			
		baseRect.x = Screen.width - matrixCenter.x - (baseRect.x + baseRect.width) * ScaleFactor;
		baseRect.y = Screen.height - matrixCenter.y - (baseRect.y + baseRect.height) * ScaleFactor;		
		baseRect.width *= ScaleFactor;
		baseRect.height *= ScaleFactor;
		
		return baseRect;
	}	
	
	public Rect ScaledRectCenter(float xDistanceFromCorner, float yDistanceFromCorner, float width, float height)
	{			
		return ScaledRectCenter(new Rect(xDistanceFromCorner,yDistanceFromCorner,width,height));
	}
	
	
	//Top Left corners are a special case
	public Rect ScaledRectCenter(Rect baseRect)
	{			
		// Half the size is subtracted before scaling. With a 32-wide texture, x = 0 and scale 2 on
		// a 960 px screen, x = -480 + 480 - 32 = -32.
		baseRect.x = -matrixCenter.x + Mathf.Round(Screen.width * 0.5f) + (baseRect.x - Mathf.Round(baseRect.width*0.5f)) * ScaleFactor;
		baseRect.y = -matrixCenter.y + Mathf.Round(Screen.height * 0.5f) + (baseRect.y - Mathf.Round(baseRect.height*0.5f)) * ScaleFactor;	
		baseRect.width *= ScaleFactor;
		baseRect.height *= ScaleFactor;
		
		return baseRect;
	}	
	
	public Rect FullScreenRect()
	{			
		// Covers the whole screen unscaled, whatever the level.
		return new Rect(-matrixCenter.x,-matrixCenter.y,Screen.width,Screen.height);
	}
	
	public Vector2 ScaledVector2(float x, float y)
	{
		return ScaledVector2(new Vector2(x,y));	
	}
	
	
	
	public Vector2 ScaledVector2(Vector2 baseVector2)
	{
		return baseVector2 * ScaleFactor;
	}

	private static ScreenCtrl s_Instance = null;
	public static ScreenCtrl instance
	{
		get
		{
			// The instance is cached after the first search. It stays null, and is searched again,
			// while the scene has none.
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof (ScreenCtrl)) as ScreenCtrl;
				if (s_Instance == null)
				{
					Debug.LogWarning("Could not locate an ScreenCtrl object. You have to have exactly one ScreenCtrl in the scene.");
				}
			}
			return s_Instance;
		}
	}
	
	
	public Vector2 AlignInput(Vector2 input)
	{
		//they set up the input as though it were 0,0 in the top left.  They also reversed the y component, so that it is at zero on the bottom.  We need to flip it back (for our usage)
		//Not sure what the z componnet is all about?  The 'near clip plane'--so that we could still miss other colliders past the normal collider that look like collisions?

		Vector3 mousePos = new Vector3(input.x, Screen.height - input.y, 0.0f);		
		// The inverse maps a screen pixel back into the space the GUI draws in.
		Matrix4x4 matInv = matrix.inverse;		
		Vector3 newMousePos = matInv.MultiplyPoint3x4(mousePos);		
			
		return new Vector2(newMousePos.x,(newMousePos.y));				
	}
	
	public bool showDebugInfo;
	
	
	
	//we have to query dimensions every frame on Windows since changes can be made at any time (and if so, we want to fix the dimension right away)
	void CheckScreenDimensions()
	{
			// matrixCenter is only recomputed when the size or offset changes.
			if (Screen.width != savedScreenWidth || Screen.height != savedScreenHeight || matrixCenterOffset != prevMatrixCenterOffset)
			{			
				if (centerMatrixOnScreen)
				{
					matrixCenter.x = Mathf.Round(Screen.width * 0.5f) + matrixCenterOffset.x;
					matrixCenter.y = Mathf.Round(Screen.height * 0.5f) + matrixCenterOffset.y;
				}
	
				savedScreenWidth = Screen.width;
				savedScreenHeight = Screen.height;
				
				prevMatrixCenterOffset = matrixCenterOffset;
			}		
	}
	
	private int savedScreenWidth;
	private int savedScreenHeight;
	
	// Update is called once per frame
	void Update()
	{				
		CheckScreenDimensions();
		
		if (matrixAngle != prevMatrixAngle)
		{
			quat.eulerAngles = new Vector3(0,0,matrixAngle);
		}

		// The matrix is rebuilt only when the angle, centre or scale has changed.
		if (matrixAngle != prevMatrixAngle || matrixCenter != prevMatrixCenter || matrixScale != prevMatrixScale)
		{
			matrix = Matrix4x4.TRS(matrixCenter, quat, matrixScale);
			
			prevMatrixAngle = matrixAngle;
			prevMatrixCenter = matrixCenter;	
			prevMatrixScale = matrixScale;
		}
	}
	
	void OnGUI()
	{
		if (showDebugInfo)
		{
			GUI.matrix = matrix;
			
			GUI.Label(ScaledRectBottomRight(5,5,200,40),Screen.width.ToString() + "x" + Screen.height.ToString() + "px @ " + (Screen.dpi).ToString("0.00") + " dpi");
		}
	}
}
