/*
 * Drives a league status panel in a Unity UI. The outer MonoBehaviour receives calls and forwards
 * them to two serialized nested structs that hold widgets assigned in the inspector. LeagueInfo
 * shows the league name, icon, rank text and score gauge, and marks the current tier slot using
 * static tables that map both LeagueTypedef and GPLeagueTypedef types onto the same six slot
 * indices. BonusText pairs a text widget with a LocaleString so the winning streak line changes
 * colour and message together. Most setters return early when a widget reference is unassigned.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InternetLeagueInfo : MonoBehaviour
{
	/// <summary>
	/// Hashed once so each animator call passes an int instead of hashing the parameter name again.
	/// </summary>
	private static readonly int ANIMATOR_ACTIVE_FLAG = Animator.StringToHash("IsActive");

	private static readonly Color32 NOT_ACHIEVE_TEXT_COLOR = new Color32(38, 103, 225, byte.MaxValue);

	private static readonly Color32 ACHIEVE_TEXT_COLOR = new Color32(240, 63, 0, byte.MaxValue);

	/// <summary>
	/// Locale keys for the winning streak line; only the not-achieved key is given a replace proc
	/// carrying the remaining count.
	/// </summary>
	private static readonly int NOT_ACHIEVE_VICTORY_STREAK = 213;

	private static readonly int ACHIEVE_VICTORY_STREAK = 99;

	[SerializeField]
	private Animator _animator;

	[SerializeField]
	private InternetLeagueInfo.LeagueInfo _leagueInfo = default(InternetLeagueInfo.LeagueInfo);

	[SerializeField]
	private InternetLeagueInfo.BonusText _winningStreakText = default(InternetLeagueInfo.BonusText);

	[SerializeField]
	private LocaleString _dailyVictoryText;

	[SerializeField]
	private GameObject _rankUpSoonObj;

	public void setActive(bool isActive)
	{
		if (_animator == null)
		{
			return;
		}
		// Writes the parameter only when it differs, so repeated calls with the same value leave
		// the animator untouched.
		bool wasActive = _animator.GetBool(InternetLeagueInfo.ANIMATOR_ACTIVE_FLAG);
		if (wasActive != isActive)
		{
			_animator.SetBool(InternetLeagueInfo.ANIMATOR_ACTIVE_FLAG, isActive);
		}
	}

	/// <summary>
	/// Both overloads fill the same LeagueInfo; they differ only in which static table resolves the
	/// tier slot.
	/// </summary>
	public void setLeagueInfo(string leagueName, Sprite image, LeagueTypedef.TYPE leagueType)
	{
		_leagueInfo.setLeagueName(leagueName);
		_leagueInfo.setIcon(image);
		_leagueInfo.setCurrentLeague(leagueType);
	}

	public void setLeagueInfo(string leagueName, Sprite image, GPLeagueTypedef.TYPE leagueType)
	{
		_leagueInfo.setLeagueName(leagueName);
		_leagueInfo.setIcon(image);
		_leagueInfo.setCurrentLeague(leagueType);
	}

	public void setLeagueRank(int rank)
	{
		_leagueInfo.setLeagueRank(rank);
	}

	public void setScoreGauge(uint leagueTargetScore, uint currentScore)
	{
		// A zero target shows a full bar (LeagueInfo.setScoreGauge).
		_leagueInfo.setScoreGauge(leagueTargetScore, currentScore);
	}

	/// <summary>
	/// Chooses between two locale keys; with no LocaleString assigned the call does nothing.
	/// </summary>
	public void setDailyVictoryText(bool isDone)
	{
		if (_dailyVictoryText == null)
		{
			return;
		}
		if (isDone)
		{
			_dailyVictoryText.setLocaleString(271, null);
		}
		else
		{
			_dailyVictoryText.setLocaleString(99, null);
		}
	}

	/// <summary>
	/// A positive count takes the not-achieved colour and key with the count substituted, e.g. 3
	/// shows the message filled with 3; zero or a negative count is treated as achieved and uses no
	/// substitution.
	/// </summary>
	public void setWinningStreakText(int remaining)
	{
		if (remaining > 0)
		{
			// The count reaches the proc through setRemaining, not the constructor argument.
			LocaleUtility.LeagueWinningStreakReplaceProc leagueWinningStreakReplaceProc = new LocaleUtility.LeagueWinningStreakReplaceProc(0);
			leagueWinningStreakReplaceProc.setRemaining(remaining);
			this._winningStreakText.setColor(InternetLeagueInfo.NOT_ACHIEVE_TEXT_COLOR);
			this._winningStreakText.setLocaleString(InternetLeagueInfo.NOT_ACHIEVE_VICTORY_STREAK, leagueWinningStreakReplaceProc);
		}
		else
		{
			this._winningStreakText.setColor(InternetLeagueInfo.ACHIEVE_TEXT_COLOR);
			this._winningStreakText.setLocaleString(InternetLeagueInfo.ACHIEVE_VICTORY_STREAK, null);
		}
	}

	public void setActiveRankUpScoreMessage(bool isActive)
	{
		if (_rankUpSoonObj != null)
		{
			_rankUpSoonObj.SetActive(isActive);
		}
	}

	/// <summary>
	/// Wraps the league widgets; each setter writes only into the referenced UI objects.
	/// </summary>
	[Serializable]
	private struct LeagueInfo
	{
		private static readonly int LEAGUE_RANK = 98;

		/// <summary>
		/// The current tier is drawn white at full size, every other tier grey at 70% size.
		/// </summary>
		private static readonly Color NORMAL_ICON_COLOR = new Color(0.5f, 0.5f, 0.5f);

		private static readonly Color HIGHLIGHTED_ICON_COLOR = Color.white;

		private static readonly Vector3 NORMAL_ICON_SCALE = Vector3.one * 0.7f;

		private static readonly Vector3 HIGHLIGHTED_ICON_SCALE = Vector3.one;

		/// <summary>
		/// Keys are boxed enum values and values boxed ints; A and B variants of a tier share one
		/// slot. Filled by the static constructor.
		/// </summary>
		private static readonly Hashtable LEAGUE_TYPE_TO_ICON_INDEX;

		private static readonly Hashtable GP_LEAGUE_TYPE_TO_ICON_INDEX;

		public Image icon;

		public LocaleString leagueName;

		public LocaleString leagueRank;

		public Image scoreGauge;

		public Image[] leagueIcons;

		public GameObject[] leagueIndicators;

		public uGUITextCustom targetScoreText;

		public uGUITextCustom currentScoreText;

		public LeagueInfo(Image icon, LocaleString leagueName, LocaleString leagueRank, Image scoreGauge, Image[] leagueIcons, GameObject[] leagueIndicators, uGUITextCustom targetScoreText, uGUITextCustom currentScoreText)
		{
			this.icon = icon;
			this.leagueName = leagueName;
			this.leagueRank = leagueRank;
			this.scoreGauge = scoreGauge;
			this.leagueIcons = leagueIcons;
			this.leagueIndicators = leagueIndicators;
			this.targetScoreText = targetScoreText;
			this.currentScoreText = currentScoreText;
		}

		public void setIcon(Sprite image)
		{
			if (this.icon == null)
			{
				return;
			}
			if (image == null)
			{
				this.icon.enabled = false;
			}
			else
			{
				this.icon.enabled = true;
				this.icon.sprite = image;
			}
		}

		/// <summary>
		/// Unknown types return at once and keep the previous highlight. For CHAMPION_B the slot is
		/// 1: icon 1 turns white at scale 1, the others grey at 0.7, and only indicator 1 is
		/// active. A slot beyond an array's length dims every icon and hides every indicator.
		/// </summary>
		public void setCurrentLeague(LeagueTypedef.TYPE leagueType)
		{
			if (!InternetLeagueInfo.LeagueInfo.LEAGUE_TYPE_TO_ICON_INDEX.ContainsKey(leagueType))
			{
				return;
			}
			// The unboxing cast works because the table stores plain int values.
			int iconIndex = (int)InternetLeagueInfo.LeagueInfo.LEAGUE_TYPE_TO_ICON_INDEX[leagueType];
			if (this.leagueIcons != null)
			{
				for (int i = 0; i < this.leagueIcons.Length; i++)
				{
					Image image = this.leagueIcons[i];
					// Empty array entries are skipped so the other slots still update.
					if (!(image == null))
					{
						if (i == iconIndex)
						{
							image.color = InternetLeagueInfo.LeagueInfo.HIGHLIGHTED_ICON_COLOR;
							image.rectTransform.localScale = InternetLeagueInfo.LeagueInfo.HIGHLIGHTED_ICON_SCALE;
						}
						else
						{
							image.color = InternetLeagueInfo.LeagueInfo.NORMAL_ICON_COLOR;
							image.rectTransform.localScale = InternetLeagueInfo.LeagueInfo.NORMAL_ICON_SCALE;
						}
					}
				}
			}
			if (this.leagueIndicators != null)
			{
				for (int j = 0; j < this.leagueIndicators.Length; j++)
				{
					GameObject gameObject = this.leagueIndicators[j];
					if (!(gameObject == null))
					{
						bool active = j == iconIndex;
						gameObject.SetActive(active);
					}
				}
			}
		}

		/// <summary>
		/// Mirrors the LeagueTypedef overload with the GP table; the two must be kept in step.
		/// </summary>
		public void setCurrentLeague(GPLeagueTypedef.TYPE leagueType)
		{
			if (!InternetLeagueInfo.LeagueInfo.GP_LEAGUE_TYPE_TO_ICON_INDEX.ContainsKey(leagueType))
			{
				return;
			}
			int iconIndex = (int)InternetLeagueInfo.LeagueInfo.GP_LEAGUE_TYPE_TO_ICON_INDEX[leagueType];
			if (this.leagueIcons != null)
			{
				for (int i = 0; i < this.leagueIcons.Length; i++)
				{
					Image image = this.leagueIcons[i];
					if (!(image == null))
					{
						if (i == iconIndex)
						{
							image.color = InternetLeagueInfo.LeagueInfo.HIGHLIGHTED_ICON_COLOR;
							image.rectTransform.localScale = InternetLeagueInfo.LeagueInfo.HIGHLIGHTED_ICON_SCALE;
						}
						else
						{
							image.color = InternetLeagueInfo.LeagueInfo.NORMAL_ICON_COLOR;
							image.rectTransform.localScale = InternetLeagueInfo.LeagueInfo.NORMAL_ICON_SCALE;
						}
					}
				}
			}
			if (this.leagueIndicators != null)
			{
				for (int j = 0; j < this.leagueIndicators.Length; j++)
				{
					GameObject gameObject = this.leagueIndicators[j];
					if (!(gameObject == null))
					{
						bool active = j == iconIndex;
						gameObject.SetActive(active);
					}
				}
			}
		}

		public void setLeagueName(string league)
		{
			if (this.leagueName == null)
			{
				return;
			}
			this.leagueName.setStringDirectly(league);
		}

		/// <summary>
		/// The rank number is substituted into the LEAGUE_RANK message through the replace proc.
		/// </summary>
		public void setLeagueRank(int rank)
		{
			LocaleUtility.LeagueRankReplaceProc leagueRankReplaceProc = new LocaleUtility.LeagueRankReplaceProc(rank);
			this.leagueRank.setLocaleString(InternetLeagueInfo.LeagueInfo.LEAGUE_RANK, leagueRankReplaceProc);
		}

		/// <summary>
		/// Both texts show the raw numbers. The gauge fill is current over target as float
		/// division, e.g. 50 of 200 gives 0.25; a current score above target gives a ratio above 1.
		/// </summary>
		public void setScoreGauge(uint leagueTargetScore, uint currentScore)
		{
			if (this.targetScoreText != null)
			{
				this.targetScoreText.text = leagueTargetScore.ToString();
			}
			if (this.currentScoreText != null)
			{
				this.currentScoreText.text = currentScore.ToString();
			}
			if (this.scoreGauge != null)
			{
				float fillRate = 1f;
				if (leagueTargetScore != 0u)
				{
					fillRate = (float)currentScore / leagueTargetScore;
				}
				this.scoreGauge.fillAmount = fillRate;
			}
		}

		/// <summary>
		/// Hashtable.Add throws on a duplicate key, so each enum member may appear only once per
		/// table.
		/// </summary>
		static LeagueInfo()
		{
			Hashtable hashtable = new Hashtable();
			hashtable.Add(LeagueTypedef.TYPE.GOD_A, 0);
			hashtable.Add(LeagueTypedef.TYPE.GOD_B, 0);
			hashtable.Add(LeagueTypedef.TYPE.CHAMPION_A, 1);
			hashtable.Add(LeagueTypedef.TYPE.CHAMPION_B, 1);
			hashtable.Add(LeagueTypedef.TYPE.PRO_A, 2);
			hashtable.Add(LeagueTypedef.TYPE.PRO_B, 2);
			hashtable.Add(LeagueTypedef.TYPE.AMATEUR_A, 3);
			hashtable.Add(LeagueTypedef.TYPE.AMATEUR_B, 3);
			hashtable.Add(LeagueTypedef.TYPE.NOVIS_A, 4);
			hashtable.Add(LeagueTypedef.TYPE.NOVIS_B, 4);
			hashtable.Add(LeagueTypedef.TYPE.BABY_A, 5);
			hashtable.Add(LeagueTypedef.TYPE.BABY_B, 5);
			InternetLeagueInfo.LeagueInfo.LEAGUE_TYPE_TO_ICON_INDEX = hashtable;
			Hashtable hashtable2 = new Hashtable();
			hashtable2.Add(GPLeagueTypedef.TYPE.UNIVERSE_A, 0);
			hashtable2.Add(GPLeagueTypedef.TYPE.UNIVERSE_B, 0);
			hashtable2.Add(GPLeagueTypedef.TYPE.GALAXY_A, 1);
			hashtable2.Add(GPLeagueTypedef.TYPE.GALAXY_B, 1);
			hashtable2.Add(GPLeagueTypedef.TYPE.NEBULA_A, 2);
			hashtable2.Add(GPLeagueTypedef.TYPE.NEBULA_B, 2);
			hashtable2.Add(GPLeagueTypedef.TYPE.PLANET_A, 3);
			hashtable2.Add(GPLeagueTypedef.TYPE.PLANET_B, 3);
			hashtable2.Add(GPLeagueTypedef.TYPE.MOON_A, 4);
			hashtable2.Add(GPLeagueTypedef.TYPE.MOON_B, 4);
			hashtable2.Add(GPLeagueTypedef.TYPE.STAR_A, 5);
			hashtable2.Add(GPLeagueTypedef.TYPE.STAR_B, 5);
			InternetLeagueInfo.LeagueInfo.GP_LEAGUE_TYPE_TO_ICON_INDEX = hashtable2;
		}
	}

	/// <summary>
	/// Keeps a text's colour and its localized message as one unit for the streak line.
	/// </summary>
	[Serializable]
	private struct BonusText
	{
		public uGUITextCustom text;

		public LocaleString localeString;

		public BonusText(uGUITextCustom text, LocaleString localeString)
		{
			this.text = text;
			this.localeString = localeString;
		}

		/// <summary>
		/// Does nothing when no text widget is assigned.
		/// </summary>
		public void setColor(Color32 color)
		{
			if (this.text == null)
			{
				return;
			}
			this.text.color = color;
		}

		/// <summary>
		/// Skips when no LocaleString is assigned; a null replaceProc shows the message without
		/// substitution.
		/// </summary>
		public void setLocaleString(int localeKey, LocaleUtility.ILocaleStringReplaceProc replaceProc = null)
		{
			if (this.localeString == null)
			{
				return;
			}
			this.localeString.setLocaleString(localeKey, replaceProc);
		}
	}
}
