// Stand-in for SpeechLib, the Windows speech COM library. There is no COM here; drasaNiaForm only
// creates a voice and calls nothing on it.
namespace SpeechLib
{
	public interface SpVoice
	{
	}

	public class SpVoiceClass : SpVoice
	{
	}
}
