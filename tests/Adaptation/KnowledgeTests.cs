/*
 * Checks how a single item line is parsed into a TrialItem, and what knowledge change a trial
 * answer gives, through static AdaptationBase calls. It then checks that PlayerKnowledge changes
 * to knowledge, shown counts and distractor counts are saved with the player and read back. The
 * second test uses the player field from LevelPlay, saves it, and reads it again through a new
 * Player built from the same ID.
 */
using QuateVia.adaptation;
using QuateVia.player;
using Xunit;

namespace QuateVia.Tests
{
    public class KnowledgeTests : LevelPlay
    {
        [Fact]
        public void ItemsTakeTheirTagsAndKnowledgeChangesByTheChanceOfAGuess()
        {
            // The first word becomes the name and is upper-cased by ItemCase.Uppercase, while
            // attribute values such as the image path keep their case, and
            // hideItemBackground="true" turns off the item background.
            TrialItem item = AdaptationBase.ParseItem(
                "kala image=\"kuvat/kala\" itemType=\"DISTRACTOR\" sound=\"kala2\" hideItemBackground=\"true\" target=\"true\"",
                ItemCase.Uppercase, "sound/stream1");
            Assert.Equal("KALA", item.name);
            Assert.Equal("kuvat/kala", item.Image);
            Assert.Equal(ItemType.DISTRACTOR, item.itemType);
            Assert.Equal("kala2", item.presetSoundName);
            Assert.False(item.GetShowItemBackground());
            Assert.True(item.isTarget);
            Assert.Equal("sound/stream1", item.SoundFolder);

            // A braced word gives both the name and the preset sound name.
            TrialItem braced = AdaptationBase.ParseItem("{talo}", ItemCase.Preset, null);
            Assert.Equal("talo", braced.name);
            Assert.Equal("talo", braced.presetSoundName);
            // ItemCase.Lowercase also applies to the text attribute, so "Mikä" comes back as
            // "mikä".
            Assert.Equal("mikä on eläin?", AdaptationBase.ParseItem("text=\"Mikä on eläin?\" itemType=\"INSTRUCTION\"", ItemCase.Lowercase, null).RichText);
            // Lines starting with ";" or "//" give null, not an item.
            Assert.Null(AdaptationBase.ParseItem("; kala", ItemCase.Preset, null));
            Assert.Null(AdaptationBase.ParseItem("// kala", ItemCase.Preset, null));

            // Right: the less likely a guess, the more; wrong: the more likely a wrong guess, the less; no choice: none.
            Assert.Equal(0.1f / 0.29f * 3f, AdaptationBase.CalculateKnowledgeChange(true, 1f, 1, 3), 4);
            // With the fourth argument at 1, the change is 0 even when the third is 99.
            Assert.Equal(0f, AdaptationBase.CalculateKnowledgeChange(true, 1f, 99, 1));
            Assert.Equal(-6f, AdaptationBase.CalculateKnowledgeChange(false, 1f, 1, 1), 4);
            // Halving the second argument and raising the third from 1 to 3 gives -2, against -6
            // for the same wrong answer at 1 and 1.
            Assert.Equal(-2f, AdaptationBase.CalculateKnowledgeChange(false, 0.5f, 1, 3), 4);
            Assert.Equal(0f, AdaptationBase.CalculateKnowledgeChange(true, 1f, 3, 0));
        }

        [Fact]
        public void PlayerKnowledgeIsSavedWithThePlayerAndReadBack()
        {
            // Changes add up: "ka" gets 2.5 - 1 = 1.5.
            PlayerKnowledge.ChangeKnowledge("ka", 2.5f);
            PlayerKnowledge.ChangeKnowledge("ka", -1f);
            PlayerKnowledge.IncreaseItemKnowledge("la", 3);
            // "la" gets 3 - 5, which would be -2, but it reads back as 0.
            PlayerKnowledge.ChangeKnowledge("la", -5f);
            PlayerKnowledge.IncreaseItemKnowledge("si", 3);
            // A reset after an increase brings "si" back to 0.
            PlayerKnowledge.ResetItemKnowledge("si");
            PlayerKnowledge.IncreaseShownCount("ka");
            // The shown count of "ka" rises by 1 and then by 2, giving 3.
            PlayerKnowledge.IncreaseShownCount("ka", 2);
            PlayerKnowledge.IncreaseShownCount("la");
            PlayerKnowledge.ResetShownCount("la");
            PlayerKnowledge.SetDistractorsCount("ka", 2);
            // The distractor count of "ka" is set to 2 and then raised by 1, giving 3.
            PlayerKnowledge.IncreaseDistractorsCount("ka", 1);
            // Nothing reaches the new Player below unless it has been saved here first.
            player.SaveLocalData();

            var saved = new Player(player.playerID);
            Assert.Equal(1.5f, PlayerKnowledge.GetItemKnowledge(saved, "ka"));
            Assert.Equal(0f, PlayerKnowledge.GetItemKnowledge(saved, "la"));
            Assert.Equal(0f, PlayerKnowledge.GetItemKnowledge(saved, "si"));
            // The overloads without a player read the current player, so the reloaded one is made
            // current before they are called.
            PlayerHandler.CurrentPlayer = saved;
            Assert.Equal(3, PlayerKnowledge.GetShownCount("ka"));
            Assert.Equal(0, PlayerKnowledge.GetShownCount("la"));
            Assert.Equal(3, PlayerKnowledge.GetDistractorsCount("ka"));
        }
    }
}
