/// <summary>
/// The calls that KioskApplicationController makes on each attached application.
/// </summary>
public interface KioskApplication
{
	void Reset();
	void SetLanguage(string lang);
	void StartIdle();
	void StopIdle();
}
