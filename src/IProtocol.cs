/// <summary>
/// What every protocol offers the game; AbstractProtocol implements it.
/// </summary>
public interface IProtocol
{
	void StartAssessment();
	void Pause();
	void Resume();
	void Stop();
	void UserResponded(int response);
	void Update();

	bool IsInitializedAssessment { get; }
	bool IsInitializedFreeform { get; }
	bool IsStartedAssessment { get; }
	bool IsStartedFreeform { get; }
}
