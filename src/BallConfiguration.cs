/*
 * Sets a ball's look and physics from a GameController.BallType. Each case calls a pair of
 * helpers: one writes a colour into the renderer's shared material, and the other writes mass,
 * drag, angular drag, gravity and the kinematic flag onto the Rigidbody. Components are fetched in
 * Awake, and Start applies the white, mass 1 setup before any SetBall call.
 */
using UnityEngine;

public class BallConfiguration : MonoBehaviour {
	
	MeshFilter meshFilter;
	Renderer myRenderer;
	Rigidbody rigidBody;

	// Use this for initialization
	void Awake () {
		// The helpers below need both components to be present, but Start only logs a warning when
		// the Rigidbody is missing.
		rigidBody= GetComponent<Rigidbody>();
		myRenderer= GetComponent<Renderer> ();
	}
	void Start () {
		if( !rigidBody ){
			Debug.LogWarning ("Couldn't find RigidBody component");
		}
		//Esta es la priemera que se ejecuta, guatemala
		SetGuatemala ();
	}
	// Update is called once per frame
	void Update () {
		
	}

	public void SetBall( GameController.BallType ballType ){

		// Brazil uses the white Guatemala setup and Serbia uses the green Malawi2 setup; a value
		// outside these five falls to default and changes nothing.
		switch (ballType) {
		case GameController.BallType.Brazil:
			SetGuatemala();
			break;
		case GameController.BallType.Philippines:
			SetPhilippines ();
			break;
		case GameController.BallType.Spain:
			SetSpain();
			break;
		case GameController.BallType.Malawi:
			SetMalawi();
			break;
		case GameController.BallType.Serbia:
			SetMalawi2();
			break;
		default:
			break;
		}
	}

	void SetGuatemala(){
		GuatemalaGraphics ();
		GuatemalaPhysics ();
	}
	void SetPhilippines(){
		PhilippinesGraphics ();
		PhilippinesPhysics ();

	}
	void SetSpain(){
		SpainGraphics ();
		SpainPhysics ();
	}
	void SetMalawi(){
		MalawiGraphics ();
		MalawiPhysics ();
	}
	void SetMalawi2(){
		Malawi2Graphics ();
		Malawi2Physics ();
	}
	void GuatemalaGraphics(){
		// sharedMaterial is the material asset itself, so the colour change reaches every renderer
		// that shares it, not just this ball.
		myRenderer.sharedMaterial.SetColor ("_Color", Color.white);

	}
	void GuatemalaPhysics(){
		rigidBody.mass = 		1.0f;
		rigidBody.drag = 		0.0f;
		rigidBody.angularDrag = 0.0f;
		rigidBody.useGravity = 	true;
		rigidBody.isKinematic = false;

	}
	void PhilippinesGraphics(){
		myRenderer.sharedMaterial.SetColor ("_Color", Color.yellow);
	}
	void PhilippinesPhysics(){
		rigidBody.mass	= 		0.5f;
		rigidBody.drag			= 0.1f;
		rigidBody.angularDrag	= 0.25f;
		rigidBody.useGravity	= true;
		rigidBody.isKinematic	= false;
	}
	void SpainGraphics(){
		myRenderer.sharedMaterial.SetColor ("_Color", Color.red);
	}
	void SpainPhysics(){
		rigidBody.mass			= 0.8f;
		rigidBody.drag			= 0.1f;
		rigidBody.angularDrag	= 0.1f;
		rigidBody.useGravity	= true;
		rigidBody.isKinematic	= false;
	}
	void MalawiGraphics(){
		myRenderer.sharedMaterial.SetColor ("_Color", Color.magenta);
	}
	void MalawiPhysics(){
		rigidBody.mass = 0.8f;
		rigidBody.drag = 0.0f;
		rigidBody.angularDrag = 0.0f;
		rigidBody.useGravity = true;
		rigidBody.isKinematic = false;
	}
	void Malawi2Graphics(){
		myRenderer.sharedMaterial.SetColor ("_Color", Color.green);
	}
	void Malawi2Physics(){
		rigidBody.mass			= 0.5f;
		rigidBody.drag			= 0.1f;
		rigidBody.angularDrag	= 0.0f;
		rigidBody.useGravity	= true;
		rigidBody.isKinematic	= false;
	}
}
