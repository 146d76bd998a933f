/*
 * Animates crown icons that fly in screen space to each team's MVP and then mark that player's
 * name plate. The component holds one effect for red and one for blue, plus the last MVP index per
 * team; init must pass the name-plate UI, players and camera, and the owner calls update each
 * frame. setTo takes the crown off the team's previous MVP, then either stops that team's effect
 * when given -1 or starts a flight toward the new player. A flight ends when its timer, rising 2.5
 * per second of game time, reaches 1; the crown is then switched on and the icons hidden.
 */
using UnityEngine;

public class MoveCrown : MonoBehaviour
{
	/// <summary>
	/// Timer units per second, so a flight takes 1 / 2.5 = 0.4 seconds.
	/// </summary>
	public const float CROWN_MOVE_SPEED = 2.5f;
	/// <summary>
	/// Spacing between trailing icons, scaled by deltaTime and each icon's index in update.
	/// </summary>
	public const float CROWN_DISTANCE = 10.0f;
	/// <summary>
	/// The target point is 2 world units above the player and, after projection, 20 screen units
	/// higher.
	/// </summary>
	public const float CROWN_ADD_TARGET_POSITION_Y = 2.0f;
	public const float CROWN_ADD_UI_POSITION_Y = 20.0f;
	/// <summary>
	/// Fractions along the straight start-to-target line where the two inner Bezier control points
	/// sit.
	/// </summary>
	public const float CROWN_BEZIER_POINT_1 = 0.8f;
	public const float CROWN_BEZIER_POINT_2 = 0.97f;
	
	[SerializeField] private CrownEffect _redCrownEffect	= new CrownEffect();
	[SerializeField] private CrownEffect _blueCrownEffect	= new CrownEffect();
	/// <summary>
	/// Last MVP player per team, indexed by the team enum's integer value; -1 means none.
	/// </summary>
	private int[] _mvpPlayerIndices = new int[2]{ -1, -1 };
	
	/// <summary>
	/// Held in fields, so calls on _redCrownEffect and _blueCrownEffect change the stored struct in
	/// place.
	/// </summary>
	[System.Serializable]
	private struct CrownEffect
	{
		[SerializeField] private Transform[] iconTransforms;
		[SerializeField] private CanvasGroup canvas;
		private GPNamePlateUI ui;
		private PlayerController playerController;
		private BattleCameraController camera;
		private Vector3 startPos;
		private float moveTimer;
		private bool move;
		private int targetPlayerIndex;
		private Bezier bezier;
		
		public void init(GPNamePlateUI ui, PlayerController player, BattleCameraController battleCamera)
		{
			targetPlayerIndex = -1;
			bezier = new Bezier();
			this.ui = ui;
			this.playerController = player;
			this.camera = battleCamera;
		}
		
		public void update()
		{
			if (!move || playerController == null || iconTransforms == null || bezier == null || targetPlayerIndex == -1)
			{
				return;
			}
			
			Player targetPlayer = playerController.getPlayer(targetPlayerIndex);
			if (targetPlayer == null)
			{
				return;
			}
			float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;
			
			moveTimer += deltaTime * CROWN_MOVE_SPEED;
			
			Vector3 targetPos = getScrPos(targetPlayer.pos);
			
			if (moveTimer < 1.0f)
			{
				Vector3 direct = targetPos - startPos;
				Vector4 v1 = startPos;
				// Control points are rebuilt every frame from the player's current screen
				// position, so the curve follows a moving target.
				Vector4 v2 = startPos + direct * CROWN_BEZIER_POINT_1;
				Vector4 v3 = startPos + direct * CROWN_BEZIER_POINT_2;
				Vector4 v4 = targetPos;
				bezier.setPoints(v1, v2, v3, v4);
				
				for (int i = 0; i < iconTransforms.Length; ++i)
				{
					Transform iconTransform = iconTransforms[i];
					if (iconTransform == null)
					{
						continue;
					}
					// Icon i trails the lead by deltaTime * i * 10 timer units, clamped at the
					// start: at 60 fps about 0.17 for icon 1 and 0.33 for icon 2.
					float clampedMoveTimer = Mathf.Max(0.0f, moveTimer - deltaTime * i * CROWN_DISTANCE);
					iconTransform.position = bezier.getPoint(clampedMoveTimer);
				}
			}
			else
			{
				// 移動中断
				for (int i = 0; i < iconTransforms.Length; ++i)
				{
					Transform iconTransform = iconTransforms[i];
					if (iconTransform == null)
					{
						continue;
					}
					// Past 1 every icon snaps onto the target, the crown is set on the player's
					// plate, and the icons hide.
					iconTransform.position = targetPos;
				}
				
				// MVP設定
				setMVP(targetPlayerIndex, true);
				hideIcons();
				move = false;
			}
		}
		
		public void reset()
		{
			hideIcons();
			move = false;
			targetPlayerIndex = -1;
		}
		
		public void setTo(int playerIndex)
		{
			if (playerController == null)
			{
				return;
			}
			Player targetPlayer = playerController.getPlayer(targetPlayerIndex);
			if (targetPlayer == null || targetPlayer.isDead && !targetPlayer.isDying)
			{
				// プレイヤーが死んだため移動開始しなくても済む場合は移動させずにMVPマークのみを設定する
				setMVP(playerIndex, true);
			}
			else if (iconTransforms != null)
			{
				// 移動開始
				moveTimer = 0;
				Transform firstIconTransform = iconTransforms[0];
				// 移動途中にアイコン移動の途中で再移動させられた場合
				if (move && firstIconTransform != null)
				{
					startPos = firstIconTransform.position; // 現在地から再度移動をスタート
				}
				else
				{
					startPos = getScrPos(targetPlayer.pos);
					for (int i = 0; i < iconTransforms.Length; ++i)
					{
						Transform iconTransform = iconTransforms[i];
						if (iconTransform == null)
						{
							continue;
						}
						iconTransform.position = startPos;
					}
				}
				
				showIcons();
				move = true;
			}
			// update flies toward this index from now on.
			targetPlayerIndex = playerIndex;
		}
		
		public void clear(int playerIndex)
		{
			// MVP消去
			setMVP(playerIndex, false);
		}
		
		private void setMVP(int playerIndex, bool enable)
		{
			if (ui == null)
			{
				return;
			}
			ui.setActiveCrown(playerIndex, enable);
		}
		
		private Vector3 getScrPos(Vector3 pos)
		{
			if (camera == null)
			{
				return Vector3.zero;
			}
			pos.y += CROWN_ADD_TARGET_POSITION_Y;
			pos = camera.wldToScrPoint(pos);
			pos.y += CROWN_ADD_UI_POSITION_Y;
			return pos;
		}
		
		private void showIcons()
		{
			if (canvas == null)
			{
				return;
			}
			// Icons are shown and hidden through the group's alpha only.
			canvas.alpha = 1.0f;
		}
		
		private void hideIcons()
		{
			if (canvas == null)
			{
				return;
			}
			canvas.alpha = 0.0f;
		}
	}

	public void init(GPNamePlateUI ui, PlayerController player, BattleCameraController battleCamera)
	{
		_redCrownEffect.init(ui, player, battleCamera);
		_blueCrownEffect.init(ui, player, battleCamera);
	}
	
	public void update()
	{
		_redCrownEffect.update();
		_blueCrownEffect.update();
	}
	
	public void reset()
	{
		_redCrownEffect.reset();
		_blueCrownEffect.reset();
		for (int i = 0; i < _mvpPlayerIndices.Length; ++i)
		{
			_mvpPlayerIndices[i] = -1;
		}
	}
	
	public void setTo(MoveSceneParam.GPTeamParam.TEAM_TYPE team, int playerIndex)
	{
		if (team == MoveSceneParam.GPTeamParam.TEAM_TYPE.RED)
		{
			// The previous MVP loses the crown before the new one is set; -1 instead stops the
			// flight and hides the icons.
			_redCrownEffect.clear(_mvpPlayerIndices[(int)team]);
			if (playerIndex == -1)
			{
				_redCrownEffect.reset();
			}
			else
			{
				_redCrownEffect.setTo(playerIndex);
			}
			_mvpPlayerIndices[(int)team] = playerIndex;
		}
		else if (team == MoveSceneParam.GPTeamParam.TEAM_TYPE.BLUE)
		{
			_blueCrownEffect.clear(_mvpPlayerIndices[(int)team]);
			if (playerIndex == -1)
			{
				_blueCrownEffect.reset();
			}
			else
			{
				_blueCrownEffect.setTo(playerIndex);
			}
			_mvpPlayerIndices[(int)team] = playerIndex;
		}
	}
}
