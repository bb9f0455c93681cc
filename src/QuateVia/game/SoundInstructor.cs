using QuateVia.sound;
using UnityEngine;

namespace QuateVia.game
{
    /// <summary>
    /// Spoken instructions of the game; each is a clip named after its InstructionSound in the instructions sound folder.
    /// </summary>
    public static class SoundInstructor
    {
        private const string InstructionFolder = "sound/instructions/";

        /// <summary>
        /// The enum member's name is appended to the folder, so renaming a member also needs a
        /// renamed clip.
        /// </summary>
        public static AudioClip CreateInstructionClip(InstructionSound instruction)
        {
            return BaseSoundEngine.LoadClip(InstructionFolder + instruction);
        }
    }
}
