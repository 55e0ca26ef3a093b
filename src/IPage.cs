/*
 * A page of a scene's UI flow (a gallery, a clip, a sequence). The scene manager initialises each
 * page once, then activates and deactivates the current one, and pauses and resumes it as the AR
 * target is lost and found.
 */
public interface IPage
{
	void Initialise();
	void Activate();
	void Deactivate();
	void Pause();
	void Resume();
}
