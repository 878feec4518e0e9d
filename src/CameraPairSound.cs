/// <summary>
/// The sound played while the camera moves between camera1 and camera2 (either way). The
/// constructor gives the sound a silent source on camera1; CameraControls fades it in and out and
/// keeps stoppedTime/startedTime.
/// </summary>
public class CameraPairSound
{
    public Element camera1;
    public Element camera2;
    public Sound sound;
    public float stoppedTime = -1.0f;
    public float startedTime = -1.0f;

    public CameraPairSound(Element camera1, Element camera2, Sound sound)
    {
        this.camera1 = camera1;
        this.camera2 = camera2;
        this.sound = sound;
        AudioPlayer.create3DSource(sound, camera1.gameObject);
        sound.source.volume = 0.0f;
    }
}
