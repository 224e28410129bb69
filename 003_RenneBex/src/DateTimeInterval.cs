using System;

namespace RenneBex
{
	/// <summary>
	/// A time range with optional bounds. The constructors and setters always leave at least one
	/// bound set.
	/// </summary>
	public class DateTimeInterval
	{
		DateTime? _MinTime;
		DateTime? _MaxTime;

		public DateTimeInterval(DateTime p_MinTime, DateTime p_MaxTime)
		{
			this.SetInterval(p_MinTime, p_MaxTime);
		}

		/// <summary>
		/// With after true, only times later than p_Time match; otherwise only times earlier.
		/// </summary>
		public DateTimeInterval(DateTime p_Time, bool after)
		{
			if (after)
				SetInterval(p_Time, null);
			else
				SetInterval(null, p_Time);
		}

		public void SetInterval(DateTime? p_MinTime, DateTime? p_MaxTime)
		{
			//Either Min or Max should be set, they cannot both be null
			if (p_MinTime == null && p_MaxTime == null)
				throw new ArgumentException("p_Min and p_Max can't both be null");

			if (p_MaxTime != null
				&& p_MinTime != null
				&& p_MinTime.Value.Ticks > p_MaxTime.Value.Ticks)
				throw new ArgumentException("start time 'p_MinTime' cannot be after end time 'p_MaxTime' of interval");

			//Set Min and Max properties
			_MinTime = p_MinTime;
			_MaxTime = p_MaxTime;
		}

		/// <summary>
		/// Both bounds are exclusive, so a time equal to Min or Max is outside.
		/// </summary>
		public bool IsInInterval(DateTime p_DateTime)
		{
			//Check min interval
			bool result = true;
			if (_MinTime != null)
				result = result && (p_DateTime.Ticks > _MinTime.Value.Ticks);

			//Check max interval
			if (_MaxTime != null)
				result = result && (p_DateTime.Ticks < _MaxTime.Value.Ticks);

			return result;
		}

		public DateTime Min
		{
			// An open lower bound reads as DateTime.MinValue, and an open upper bound reads as
			// DateTime.MaxValue.
			get { return _MinTime == null ? DateTime.MinValue : _MinTime.Value; }
			set
			{
				//A min after max moves the old max to min and the new value to max
				if (_MaxTime != null && _MaxTime.Value.Ticks < value.Ticks)
				{
					// For example, with Max at 10:00, setting Min to 12:00 gives Min 10:00 and Max
					// 12:00.
					_MinTime = _MaxTime;
					_MaxTime = value;
					return;
				}

				_MinTime = value;
			}
		}

		public DateTime Max
		{
			get { return _MaxTime == null ? DateTime.MaxValue : _MaxTime.Value; }
			set
			{
				//A max before min moves the old min to max and the new value to min
				if (_MinTime != null && _MinTime.Value.Ticks > value.Ticks)
				{
					_MaxTime = _MinTime;
					_MinTime = value;
					return;
				}

				_MaxTime = value;
			}
		}
	}
}
