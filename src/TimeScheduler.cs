/// <summary>
/// Runs events after a delay. Each schedule takes a free slot of the table sized by init, and its
/// slot index is its id, so callers can keep per-id flags in an array of the same size. update
/// counts the game's frame time down and calls each event once when its time runs out.
/// </summary>
public class TimeScheduler
{
	//--------------------------------------------------
	// 定義
	//--------------------------------------------------
	/// <summary>The argument handed back to a schedule's event; callers cast it to their own type.</summary>
	public interface IScheduleParam
	{
	}

	/// <summary>The event of a schedule, called with its param and its id.</summary>
	public delegate void ScheduleEvent( IScheduleParam param, int scheduleId );

	/// <summary>The id returned when every slot is taken.</summary>
	private const int INVALID_ID = -1;

	private class Schedule
	{
		public ScheduleEvent	onEvent;
		public IScheduleParam	param;
		public float			remainingTime;
	}

	//--------------------------------------------------
	// 変数
	//--------------------------------------------------
	private Schedule[]	_schedules	= new Schedule[0];
	private Schedule[]	_running	= new Schedule[0];

	//--------------------------------------------------
	// メソッド
	//--------------------------------------------------
	/// <summary>
	/// Makes room for scheduleMax schedules at once and drops any pending one.
	/// </summary>
	public void init( int scheduleMax )
	{
		_schedules	= new Schedule[scheduleMax];
		_running	= new Schedule[scheduleMax];
	}

	/// <summary>
	/// Schedules onEvent to run with param once delayTime seconds of game time have passed.
	/// Returns its id, or -1 when the table is full.
	/// </summary>
	public int addSchedule( ScheduleEvent onEvent, IScheduleParam param, float delayTime )
	{
		for( int i = 0; i < _schedules.Length; ++i )
		{
			if( _schedules[i] != null )
			{
				continue;
			}
			_schedules[i] = new Schedule
			{
				onEvent			= onEvent,
				param			= param,
				remainingTime	= delayTime,
			};
			return i;
		}
		return INVALID_ID;
	}

	/// <summary>Cancels the schedule of this id; an empty or invalid id is ignored.</summary>
	public void removeSchedule( int scheduleId )
	{
		if( scheduleId < 0 || scheduleId >= _schedules.Length )
		{
			return;
		}
		_schedules[scheduleId] = null;
	}

	/// <summary>
	/// Advances every schedule by this frame's game time and runs those whose time has run out,
	/// in id order. A schedule added by an event starts counting from the next update.
	/// </summary>
	public void update()
	{
		float deltaTime = SingletonBase<TimeAdapter>.getInstance().deltaTime;

		System.Array.Copy( _schedules, _running, _schedules.Length );
		for( int i = 0; i < _running.Length; ++i )
		{
			Schedule schedule = _running[i];
			_running[i] = null;
			// Skips a slot emptied, or emptied and taken again, by an earlier event.
			if( schedule == null || _schedules[i] != schedule )
			{
				continue;
			}

			schedule.remainingTime -= deltaTime;
			if( schedule.remainingTime > 0f )
			{
				continue;
			}

			// The slot is freed first, so the event may add a schedule that reuses it.
			_schedules[i] = null;
			if( schedule.onEvent != null )
			{
				schedule.onEvent( schedule.param, i );
			}
		}
	}
}
