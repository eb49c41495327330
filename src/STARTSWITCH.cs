/// <summary>
/// Sound-effect indices into SoundManager.mSFX.
/// </summary>
public enum STARTSWITCH
{
    PUSH
}
