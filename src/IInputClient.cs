/*
 * Base for touch handlers: on Awake it finds an InputProvider if none is assigned, and it
 * subscribes onDown, onMove and onUp while enabled and unsubscribes when disabled. A handler that
 * returns true stops later listeners from receiving that event.
 */
using UnityEngine;

public abstract class IInputClient : MonoBehaviour {
	public InputProvider inputProvider;

	void Awake()
	{

		if (!inputProvider) {
			inputProvider = (InputProvider) FindObjectOfType (typeof(InputProvider));
		}

		doAwake ();
	}
	protected virtual void doAwake()
	{

	}

	protected abstract bool onDown(Vector2 pos);
	protected abstract bool onMove(Vector2 pos);
	protected abstract bool onUp();

	void OnEnable()
	{
		registerListeners ();
	}

	void OnDisable()
	{
		unregisterListeners ();
	}

	protected  void OnDestroy() {

	}

	private void registerListeners()
	{
		inputProvider.AddDownListener (onDown);
		inputProvider.AddMoveListener (onMove);
		inputProvider.AddUpListener (onUp);
	}

	private void unregisterListeners()
	{
		inputProvider.RemoveDownListener (onDown);
		inputProvider.RemoveMoveListener (onMove);
		inputProvider.RemoveUpListener (onUp);

	}

}
