// The scene builders: each lays out the named objects that a scene's scripts look up or are
// wired to in the inspector, with their components, as the Unity scene file would.
using System;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

/// <summary>
/// Builds each scene's objects in code. Register maps six scene names to builder methods. Each
/// builder uses Make and Add to create named objects, parent them and attach the components the
/// scene scripts look up, ending with the scene's manager. Shared pieces come from helpers:
/// MainCamera for the tagged camera, VideoScene for what Pass and Joy both need, Gallery for a
/// gallery with its arrow buttons, and CardPrefab for card templates.
/// </summary>
public static class Scenes
{
	public static void Register()
	{
		// These names are what the "load" command checks with Host.HasScene and passes to the
		// interop's LoadScene.
		Host.RegisterScene("sceneShirts", Shirts);
		Host.RegisterScene("sceneTrophy", Trophy);
		Host.RegisterScene("scenePass", Pass);
		Host.RegisterScene("sceneJoy", Joy);
		Host.RegisterScene("sceneShoot", Shoot);
		Host.RegisterScene("sceneSeat", Seat);
	}

	static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
	{
		GameObject go = new GameObject(name);
		// Parenting does not keep the world position, and the position is set afterwards, so x, y
		// and z are relative to the parent.
		if (parent != null) go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component
	{
		// The object sits at its parent's origin, or at the world origin when there is no parent.
		return Make(name, parent).AddComponent<T>();
	}

	static Camera MainCamera(float z = -10f)
	{
		Camera cam = Add<Camera>("ARCamera");
		cam.tag = "MainCamera";
		// By default the camera is placed 10 units back along z from objects built at the origin.
		cam.transform.position = new Vector3(0, 0, z);
		return cam;
	}

	/// <summary>A card prefab: its first child holds the renderer the card texture goes on.</summary>
	static GameObject CardPrefab(string name)
	{
		GameObject prefab = Host.Prefab(name);
		GameObject face = Host.Prefab("CardFace");
		face.AddComponent<Renderer>();
		face.transform.SetParent(prefab.transform, false);
		return prefab;
	}

	static KineticFlow Gallery(string name)
	{
		// The arrows object is a separate root rather than a child of the gallery.
		GameObject arrows = Make("arrows");
		Add<Button>("right-arrow", arrows.transform);
		Add<Button>("left-arrow", arrows.transform);
		return Add<KineticFlow>(name);
	}

	public static void Shirts()
	{
		Add<Camera>("ShirtsCamera").tag = "MainCamera";
		// The camera is looked up by name to add the gyro controller that SceneShirtsManager finds
		// and resets after loading.
		GameObject.Find("ShirtsCamera").AddComponent<SimpleGyroController>();
		Button select = Add<Button>("ShirtSelectionBtn");
		// SceneShirtsManager finds this label with GetComponentInChildren and writes the localised
		// select text into it.
		Add<Text>("Label", select.transform);
		Add<Text>("ShirtCountryLbl");
		Scroller scroller = Add<Scroller>("Scroller");
		Make("ScrollerRoot", scroller.transform);
		// The slider and its handle go straight into the scroller's fields, and the manager hides
		// and shows the slider while shirts load.
		scroller.slider = Add<Slider>("Slider");
		scroller.sliderHandle = Add<DetectPress>("Handle", scroller.slider.transform);
		// SceneShirtsManager destroys this button once loading ends.
		Add<Button>("GyroResetButton");
		// SceneShirtsManager passes these bytes to its TextureCache.
		Add<SceneShirtsManager>("SceneManager").WhiteProxy = new TextAsset("white proxy texture");
	}

	public static void Trophy()
	{
		MainCamera();
		Add<InputProvider>("InputProvider");
		Transform target = Add<TrackableBehaviour>("ARTargetRoot").transform;
		Transform content = Make("ARContentRoot", target).transform;
		// The hotspots sit under ARTargetRoot, then ARContentRoot, then trophyHotspotsRoot.
		Transform hotspots = Make("trophyHotspotsRoot", content).transform;
		// Two columns of three in front of the camera: 1 to 3 on the left from the top, 4 to 6 on the right.
		for (int i = 1; i <= 6; i++) {
			// For i = 5, (5 - 1) % 3 = 1 gives y = 0 at x = 1.5.
			Make("trophyHotspot" + i, hotspots, i <= 3 ? -1.5f : 1.5f, 2f - 2f * ((i - 1) % 3)).AddComponent<BoxCollider>();
		}
		Make("Crosshair");
		Make("DragHint");
		GameObject manager = Make("SceneManager");
		// All three scripts share the SceneManager object.
		manager.AddComponent<DragToRotate>();
		manager.AddComponent<TapToSelect>();
		manager.AddComponent<SceneTrophyManager>();
	}

	/// <summary>What the pass and joy scenes share: camera, input, AR target, help icons and the video plane.</summary>
	static void VideoScene()
	{
		MainCamera();
		Add<InputProvider>("InputProvider");
		Add<TrackableBehaviour>("ARTargetRoot");
		Make("Crosshair");
		Make("SwipeLeftRightHelpIcon");
		GameObject video = Make("VideoPlane");
		video.AddComponent<Renderer>();
		// The video player and the renderer it can draw on share the plane.
		video.AddComponent<MediaPlayerCtrl>();
	}

	public static void Pass()
	{
		VideoScene();
		Make("SwipeUpHelpIcon");
		Add<SwipeRecognizer>("FingerGestures");
		Camera footballCamera = Add<Camera>("FootballCamera");
		Add<CamSpaceAlign>("FootballSSCtrl");
		// The ball is a child of FootballCamera, 5 units ahead on its local z.
		GameObject football = Make("football", footballCamera.transform, 0, 0, 5);
		Animation animation = football.AddComponent<Animation>();
		foreach (string clip in new[] { "PassC", "PassL", "PassCL", "PassCR" }) {
			AnimationClip c = new AnimationClip { name = clip, length = 1.5f };
			// The event time equals the clip length, so onAnimationEnd fires as each clip
			// finishes.
			c.AddEvent(new AnimationEvent { time = 1.5f, functionName = "onAnimationEnd" });
			animation.AddClip(c, clip);
		}
		Make("white_football", football.transform).AddComponent<Renderer>();
		Make("orange_football", football.transform).AddComponent<Renderer>();
		football.AddComponent<FootballController>();
		Gallery("PassGallery");
		Add<PassSequencePage>("PassSequencePageSolo");
		Add<PassSequencePage>("PassSequencePageShaqiri");
		// The card prefab is handed to the page's passCardPrefab field.
		Add<PassGalleryPage>("PassGalleryPage").passCardPrefab = CardPrefab("PassCard");
		Add<ScenePassManager>("SceneManager");
	}

	public static void Joy()
	{
		VideoScene();
		Gallery("JoyGallery");
		Add<JoyClipPage>("JoyClipPage");
		Add<JoyGalleryPage>("JoyGalleryPage").joyCardPrefab = CardPrefab("JoyCard");
		Add<SceneJoyManager>("SceneManager");
	}

	public static void Shoot()
	{
		MainCamera();
		Transform target = Add<TrackableBehaviour>("ARTargetRoot").transform;
		Make("ARContentRoot", target);
		Make("Crosshair");
		Make("SwipeUpHelpIcon");
		Add<GameController>("GameController");
		// The button is made a child of the object holding SceneShootVBEventHandler.
		VirtualButtonBehaviour kick = Add<VirtualButtonBehaviour>("KickVirtualButton", Add<SceneShootVBEventHandler>("VirtualButtons").transform);
		// The "vbutton KickZone" command finds the button by this name.
		kick.VirtualButtonName = "KickZone";
		GameObject audio = Make("AudioManager");
		audio.AddComponent<AudioSource>();
		audio.AddComponent<ShootAudioManager>();
		Transform environment = Make("ShootEnvironment").transform;
		foreach (string ball in new[] { "BallSerbia", "BallPhilippines", "BallSpain", "BallMalawi", "BallBrazil" }) {
			// All five balls start at the same point, one unit below the environment's origin.
			GameObject b = Make(ball, environment, 0, -1, 0);
			b.transform.localScale = Vector3.one * 0.3f;
			b.AddComponent<Renderer>();
			b.AddComponent<BoxCollider>();
			// With gravity off, a ball stays where it is until something moves it.
			b.AddComponent<Rigidbody>().useGravity = false;
		}
		// The goal: a wall ahead of the balls for a shot to hit.
		Make("Goal", environment, 0, 0, 6).AddComponent<BoxCollider>().size = new Vector3(20, 20, 1);
		Add<SceneShootInputManager>("InputManager");
		Add<SceneShootManager>("SceneManager");
	}

	public static void Seat()
	{
		// The "bgchange" command finds this VuforiaBehaviour.
		Add<VuforiaBehaviour>("ARCamera").tag = "MainCamera";
		// The "word" command reports recognised words to this component.
		Add<TextRecoBehaviour>("TextRecognition");
		Add<Text>("RecoResult");
		Add<SceneSeatManager>("SceneManager");
	}
}
