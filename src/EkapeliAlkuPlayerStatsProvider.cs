/// <summary>
/// Computes a player's reading statistics and turns them into rows for the player manager screen.
/// OnPlayerDataProcessBegin counts known letters and resets two accumulators.
/// OnPlayerDataProcessTrial then feeds each qualifying trial into those accumulators until both
/// have enough samples. OnPlayerDataProcessEnd stores the reading level, reading speed and stats
/// version in the progress overview. GetBasicStatRows later reads these stored values back, and
/// GetAlertRows lists the player's alerts by severity and then by time.
/// </summary>
public class EkapeliAlkuPlayerStatsProvider : DefaultPlayerStatsProvider
{
	public const string KEY_KNOWN_LETTERS = "knownLetters";
	public const string KEY_READING_LEVEL = "readingLevel";
	public const string KEY_READING_SPEED = "readingSpeed";
	/// <summary>
	/// Written to PlayerStatsVersion at the end of processing. GetBasicStatRows treats a version of
	/// zero or less as stats that were never computed.
	/// </summary>
	private const int VERSION = 1;

	private ReadingLevelInfo readingLevelInfo;
	private ReadingSpeedInfo readingSpeedInfo;
	/// <summary>
	/// Letters whose knowledge is checked. The array length is also the denominator in the
	/// known-letters row, as in "12/29".
	/// </summary>
	private string[] letters;

	public EkapeliAlkuPlayerStatsProvider(string[] letters)
		: base()
	{
		this.letters = letters;
	}

	public override void OnPlayerDataProcessBegin(QuateVia.player.Player player)
	{
		QuateVia.player.ProgressOverview progressOverview = player.progressOverview;

		// Update known letters
		int knownLetters = 0;
		foreach (string s in letters)
		{
			float lowercaseKnowledge = QuateVia.adaptation.PlayerKnowledge.GetItemKnowledge(player, s.ToLowerInvariant());
			float uppercaseKnowledge = QuateVia.adaptation.PlayerKnowledge.GetItemKnowledge(player, s.ToUpperInvariant());
			// A letter counts as known when either case reaches knowledge 4. For example,
			// lowercase 3.5 and uppercase 4.2 give a maximum of 4.2, so the letter counts.
			float maxKnowledge = UnityEngine.Mathf.Max(lowercaseKnowledge, uppercaseKnowledge);
			if (maxKnowledge >= 4f)
			{
				++knownLetters;
			}
		}
		progressOverview.SetVaryingInt(KEY_KNOWN_LETTERS, knownLetters);

		// The accumulators are rebuilt on every run, so totals never carry over between players or
		// runs. OnPlayerDataProcessTrial depends on this having happened first.
		readingLevelInfo = new ReadingLevelInfo();
		readingSpeedInfo = new ReadingSpeedInfo();
	}

	public override bool OnPlayerDataProcessTrial(QuateVia.player.Player player, QuateVia.Protobuf.Logging.ProtoMiniLogTrial trial)
	{
		// Returning false tells the processor that this provider needs no further trials.
		if (readingLevelInfo.done && readingSpeedInfo.done)
		{
			return false;
		}

		// Targets shorter than three characters are skipped while processing continues, so these
		// trials count toward neither sample limit.
		if (trial.target == null || trial.target.Length < 3)
			return true;

		readingLevelInfo.Update(trial);
		readingSpeedInfo.Update(trial);

		return true;
	}

	public override void OnPlayerDataProcessEnd(QuateVia.player.Player player)
	{
		QuateVia.player.ProgressOverview progressOverview = player.progressOverview;
		progressOverview.PlayerStatsVersion = VERSION;

		float readingLevel = readingLevelInfo.ComputeReadingLevel();
		progressOverview.SetVaryingFloat(KEY_READING_LEVEL, readingLevel);

		float readingSpeed = readingSpeedInfo.ComputeReadingSpeed();
		progressOverview.SetVaryingFloat(KEY_READING_SPEED, readingSpeed);
	}

	public override QuateVia.player.alerts.PlayerAlertLevel GetPlayerAlertLevel(QuateVia.player.Player player)
	{
		return player.Alerts.GetHighestAlertLevel();
	}

	public override System.Collections.Generic.List<PlayerManagerElement.BasicStatRow> GetBasicStatRows(QuateVia.player.Player player)
	{
		// Stats that were never stored produce no rows at all, rather than rows of zeros.
		if (player.progressOverview.PlayerStatsVersion <= 0)
		{
			return null;
		}

		System.Collections.Generic.List<PlayerManagerElement.BasicStatRow> rows = new System.Collections.Generic.List<PlayerManagerElement.BasicStatRow>();

		int knownLetters = player.progressOverview.GetVaryingInt(KEY_KNOWN_LETTERS, 0);
		float readingLevel = player.progressOverview.GetVaryingFloat(KEY_READING_LEVEL, 0f);
		float readingSpeed = player.progressOverview.GetVaryingFloat(KEY_READING_SPEED, 0f);

		rows.Add(new PlayerManagerElement.BasicStatRow(Language.Get("playerManager_knowledge"), null, null));
		// P1 formats the level as a percentage with one decimal, so 0.6 shows as 60.0 percent. The
		// speed row puts its unit in a rich-text tag at 70% size.
		rows.Add(new PlayerManagerElement.BasicStatRow(Language.Get("playerManager_knowledgeLetters"), string.Format("{0}/{1}", knownLetters, letters.Length), null));
		rows.Add(new PlayerManagerElement.BasicStatRow(Language.Get("playerManager_knowledgeReadingLevel"), string.Format("{0:P1}", readingLevel), null));
		rows.Add(new PlayerManagerElement.BasicStatRow(Language.Get("playerManager_knowledgeReadingSpeed"), string.Format("{0:0.0} <size=70%>{1}</size>", readingSpeed, Language.Get("playerManager_readingSpeedUnit")), null));

		return rows;
	}

	public override System.Collections.Generic.List<PlayerManagerElement.AlertRow> GetAlertRows(QuateVia.player.Player player)
	{
		if (!player.Alerts.HasAlerts)
		{
			return null;
		}

		System.Collections.Generic.List<PlayerManagerElement.AlertRow> alertRows = new System.Collections.Generic.List<PlayerManagerElement.AlertRow>();

		System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, QuateVia.player.alerts.Alert>> playerAlerts = player.Alerts.GetAlertsAsList();
		for (int i = 0; i < playerAlerts.Count; ++i)
		{
			QuateVia.player.alerts.Alert alert = playerAlerts[i].Value;
			if (alert == null)
			{
				continue;
			}
			// The alert's key selects the localized text under "playerManager_alert_" plus that
			// key. Entries with a null alert are skipped above.
			string alertText = alert.GetAlertText(Language.Get("playerManager_alert_" + playerAlerts[i].Key));
			alertRows.Add(new PlayerManagerElement.AlertRow(alertText, alert.AlertLevel, alert.Timestamp));
		}

		// Both comparisons are negated, so higher alert levels come first, and within one level
		// the newest timestamp comes first.
		alertRows.Sort((PlayerManagerElement.AlertRow a, PlayerManagerElement.AlertRow b) => {
			if (a.alertLevel == b.alertLevel)
			{
				return -a.timestamp.CompareTo(b.timestamp);
			}
			else
			{
				return -a.alertLevel.CompareTo(b.alertLevel);
			}
		});

		return alertRows;
	}

	private struct ReadingLevelInfo
	{
		private const int NUM_SAMPLES = 50;

		private int correctAnswers;
		private int trialsProcessed;

		public bool done;

		internal void Update(QuateVia.Protobuf.Logging.ProtoMiniLogTrial trial)
		{
			if (!done)
			{
				if (trial.answerWasCorrect)
				{
					++correctAnswers;
				}

				// trialsProcessed counts every trial, correct or not, so the level is fixed after
				// 50 qualifying trials.
				if (++trialsProcessed >= NUM_SAMPLES)
				{
					done = true;
				}
			}
		}

		internal float ComputeReadingLevel()
		{
			// The count is divided by the fixed 50 and then scaled so that half correct maps to 0.
			// For example, 40 correct gives 0.8, then (0.8 - 0.5) * 2 = 0.6. Twenty-five or fewer
			// correct clamp to 0, and 50 correct gives 1.
			float trialCorrectnessPercentage = correctAnswers / (float)NUM_SAMPLES;
			float readingLevel = UnityEngine.Mathf.Clamp01((trialCorrectnessPercentage - 0.5f) * 2f);
			return readingLevel;
		}
	}

	private struct ReadingSpeedInfo
	{
		private const int NUM_SAMPLES = 100;

		private float totalTime;
		private int totalLetters;
		private int trialsProcessed;

		public bool done;

		internal void Update(QuateVia.Protobuf.Logging.ProtoMiniLogTrial trial)
		{
			if (done)
			{
				return;
			}

			// Only correct answers feed the speed, and only they count toward its 100 samples.
			if (!trial.answerWasCorrect)
			{
				return;
			}

			totalLetters += trial.target.Length;
			// Each trial adds its time per letter, not its whole time.
			float time = trial.trialSelectableTime / trial.target.Length;
			totalTime += time;

			if (++trialsProcessed >= NUM_SAMPLES)
			{
				done = true;
			}
		}

		internal float ComputeReadingSpeed()
		{
			if (trialsProcessed <= 0)
			{
				return 0f;
			}

			// Example: two correct four-letter trials with a selectable time of 2 each give
			// totalLetters 8 and totalTime 0.5 + 0.5 = 1, so the speed is 8. The guard above
			// returns 0 when no correct trial was seen.
			float readingSpeed = totalLetters / totalTime;
			return readingSpeed;
		}
	}
}
