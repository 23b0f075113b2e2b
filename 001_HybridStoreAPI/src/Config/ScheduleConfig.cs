using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace HybridStore.API.Config
{
  /// <summary>
  /// Step of job. Usually it is one of job actions, e.g  move, copy, rename etc.
  /// the job contains of series of steps
  /// </summary>
  public class HybridStoreJobStep : IComparable<HybridStoreJobStep>
  {
    public const string LocationStepTypeName = "LocationStep";

    [IgnoreDataMember]
    string stepArguments;
    [IgnoreDataMember]
    LocationStep locationStepArgument;
    /// <summary>
    /// Ordinal, case-sensitive match against LocationStepTypeName.
    /// </summary>
    [IgnoreDataMember]
    public bool IsLocationStep => StepType == LocationStepTypeName;

    [IgnoreDataMember]
    public LocationStep LocationStepArgument
    {
      get
      {
        if( StepType != LocationStepTypeName )
          return null;

        // Parsed once and cached. The StepArguments setter clears the cache, so new text is parsed
        // again on the next read.
        if( locationStepArgument == null )
        { 
          locationStepArgument = Utils.FromJSON<LocationStep>(StepArguments);
        }

        return locationStepArgument;
      }
      set
      {
        // Writes the backing field directly instead of through StepArguments, so the value cached
        // next is not cleared again.
        StepType        = LocationStepTypeName;
        stepArguments   = Utils.ToJSON(value);
        locationStepArgument = value;
      }
    }

    [DataContract]
    public class LocationStep
    {
      [IgnoreDataMember]
      public LocationStepType StepType;
      [DataMember]
      public int SourceLocation;
      [DataMember]
      public int TargetLocation;
      /// <summary>
      /// Only the name of the enum is serialized. Enum.Parse is case-sensitive and throws on
      /// unknown names or null.
      /// </summary>
      [DataMember(Name = "LocationStepType", EmitDefaultValue = true)]
      public string StepTypeText
      {
        get => StepType.ToString();
        set => StepType = (LocationStepType)System.Enum.Parse(typeof(LocationStepType), value);
      }
      
    }

    [DataContract]
    public enum LocationStepType
    {
      /// <summary>
      /// Numbering starts at 1, so an unset value is 0 and serializes as "0", which Enum.Parse
      /// reads back.
      /// </summary>
      [EnumMember]
      Copy = 1,
      [EnumMember]
      Move = 2,
      [EnumMember]
      Delete = 3
    }

    [DataMember]
    public string StepType        { get; set; }
    
    /// <summary>
    /// JSON serialized step parameters for given step type. 
    /// Some steps dont need any arguments, just set "{}" or null
    /// JSON library is used, so the parameters has to have 
    ///   attribute: [JsonProperty(PropertyName = "masterId")]   
    /// everywhere
    /// </summary>
    [DataMember]
    public string StepArguments
    {
      get => stepArguments;
      set
      {
        // Drops the parsed object so it cannot disagree with the new text.
        stepArguments   = value;
        locationStepArgument = null;
      }
    }


    /// <summary>
    /// Compare two steps. Comparison of type and arguments strings (after serialization).
    /// This is enough, because arguments should contains attribute for JSon: [JsonProperty(PropertyName = "masterId")] 
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public int CompareTo(HybridStoreJobStep other)
    {
      if (ReferenceEquals(this, other)) return 0;
      // A null other sorts after any step. string.Compare is culture-sensitive and orders null
      // before any string.
      if (other is null) return -1;

      var cmpType = string.Compare(StepType, other.StepType);
      if (cmpType != 0) return cmpType;

      return string.Compare(StepArguments, other.StepArguments);
    }

    public override string ToString()
    {
      return $"type:{StepType} arg:{StepArguments}";
    }
  }

  /// <summary>
  /// scheduling for the given job
  /// </summary>
  [DataContract]
  public class HybridStoreJobSchedule : IComparable<HybridStoreJobSchedule>
  {
    [DataMember]
    public JobDays Days;             // days of the week
    [DataMember]
    public System.TimeSpan StartTime; // if StartTime=StopTime then job runs whole day. if StopTime<StartTimeStopTime, then it runs on next day 
    [DataMember]
    public System.TimeSpan StopTime;  // if StartTime=StopTime then job runs whole day. if StopTime<StartTimeStopTime, then it runs on next day 
    [DataMember]
    public System.TimeSpan WorkInterval;        // how often will the job be triggered (e.g. EachMinutes(5) means that every 5 minuites test will be done if there is new archived file)

    public static readonly System.TimeSpan DefaultStart = new System.TimeSpan(0, 0, 0);
    public static readonly System.TimeSpan DefaultStop  = new System.TimeSpan(23, 59, 59);

    /// <summary>
    /// Shared single instance whose fields are writable; a change to it is seen by every reference.
    /// </summary>
    public static readonly HybridStoreJobSchedule Always = new HybridStoreJobSchedule()
    {
      Days          = JobDays.AllDays, 
      StartTime     = DefaultStart,
      StopTime      = DefaultStop,
      WorkInterval  = System.TimeSpan.FromMinutes(5)
    };

    /// <summary>
    /// returns actual day in JobDays enum
    /// </summary>
    public static JobDays Today => GetDayOfWeek(DateTime.Now);

    /// <summary>
    /// return give day in JobDays enum
    /// </summary>
    public static JobDays GetDayOfWeek(System.DateTime time)
    {
      // Maps DayOfWeek to JobDays. The Monday fallback is reached only for values outside the
      // seven defined days.
      switch (time.DayOfWeek)
      {
        case System.DayOfWeek.Monday: return JobDays.Monday;
        case System.DayOfWeek.Tuesday: return JobDays.Tuesday;
        case System.DayOfWeek.Wednesday: return JobDays.Wednesday;
        case System.DayOfWeek.Thursday: return JobDays.Thursday;
        case System.DayOfWeek.Friday: return JobDays.Friday;
        case System.DayOfWeek.Saturday: return JobDays.Saturday;
        case System.DayOfWeek.Sunday: return JobDays.Sunday;
      }
      return JobDays.Monday;
    }

    /// <summary>
    /// stating time in text format. If it is empty then time ZERO is used (starting whole day)
    /// </summary>
    [IgnoreDataMember]
    public string StartTimeText
    {
      get => TimeToString(StartTime);
      set => StartTime = StringToTime( value, DefaultStart);
    }

    /// <summary>
    /// stop time in text format. If it is empty then time 23:59:59 is used (stop whole day)
    /// </summary>
    [IgnoreDataMember]
    public string StopTimeText
    {
      get => TimeToString(StopTime);
      set => StopTime = StringToTime(value, DefaultStop);
    }

    /// <summary>
    /// returns time in text format
    /// </summary>
    /// <param name="ts"></param>
    /// <returns></returns>
    static string TimeToString(TimeSpan ts)
    {
      // Uses only the Hours component, so whole days are dropped: 1.02:00:00 prints as "02:00:00".
      return $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}";
    }

    /// <summary>
    /// convert time in text format into TimeSpan
    /// </summary>
    /// <param name="time"></param>
    /// <param name="defaultTime"></param>
    /// <returns></returns>
    static TimeSpan StringToTime(System.String time, TimeSpan defaultTime)
    {
      // Accepts "H", "H:M" or "H:M:S", so "7:30" gives 07:30:00. Null, empty or more than three
      // parts return defaultTime. Non-numeric parts throw FormatException. Ranges are not checked,
      // so "25" gives 1.01:00:00.
      if (!String.IsNullOrEmpty(time))
      {
        string[] ar = time.Split(':');

        int hours;
        int minutes;
        int seconds;

        if (ar.Length == 3)
        {
          hours   = Convert.ToInt32(ar[0]);
          minutes = Convert.ToInt32(ar[1]);
          seconds = Convert.ToInt32(ar[2]);
          return new TimeSpan(hours, minutes, seconds);
        }
        else if (ar.Length == 2)
        {
          hours   = Convert.ToInt32(ar[0]);
          minutes = Convert.ToInt32(ar[1]);
          seconds = 0;
          return new TimeSpan(hours, minutes, seconds);

        }
        else if (ar.Length == 1)
        {
          hours   = Convert.ToInt32(ar[0]);
          minutes = 0;
          seconds = 0;
          return new TimeSpan(hours, minutes, seconds);
        }
      }

      return defaultTime;
    }


    /// <summary>
    /// Compare two schedule nodes
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public int CompareTo(HybridStoreJobSchedule other)
    {
      if (ReferenceEquals(this, other)) return 0;
      if (other is null) return -1;
      // Compare each property.
      // If a comparison is not 0, then return it
      // If all are 0, then return 0.
      var dayCompare = (int)Days - (int)other.Days;
      if (dayCompare != 0) return dayCompare;
      var startTimeCompare = TimeSpan.Compare(StartTime, other.StartTime);
      if (startTimeCompare != 0) return startTimeCompare;
      var stopTimeCompare = TimeSpan.Compare(StopTime, other.StopTime);
      if (stopTimeCompare != 0) return stopTimeCompare;
      return TimeSpan.Compare(WorkInterval, other.WorkInterval);
    }

    public override string ToString()
    {
      return $"{Days} start:{StartTimeText}, stop:{StopTimeText}";
    }
  }

  /// <summary>
  /// Contains one job node - its step, schedule etc.
  /// </summary>
  [DataContract]
  public class HybridStoreJob
  {
    /// <summary>
    /// Unique number identifying job
    /// </summary>
    [DataMember]
    public int JobId { get; set; }

    /// <summary>
    /// Name of the job
    /// </summary>
    [DataMember]
    public string Name { get; set; }

    /// <summary>
    /// Description - any text
    /// </summary>
    [DataMember]
    public string Description { get; set; }

    /// <summary>
    /// number of last archive item id done - so the job will try to continue from that number
    /// </summary>
    [DataMember]
    public long ResumeId { get; set; }

    /// <summary>
    /// Method to determine which files are tested to be moved (e.g file time, anything else defined by some still running logic) 
    /// </summary>
    [DataMember]
    public string JobSearch { get; set; }

    /// <summary>
    /// which steps will be done based on JobExecute search - e.g. move file to other location
    /// </summary>
    [DataMember]
    public string JobExecute { get; set; }       // what steps will be done when job is triggered

    [DataMember]
    public bool Active { get; set; }

    [DataMember]
    public bool RunOnce { get; set; }             // if so, the last job counter is reseted and the job is started - it goes thru all files that are due for processing

    [DataMember]
    public List<HybridStoreJobSchedule> Schedule { get; set; }     // list of jobs triggers - calendar times

    [DataMember]
    public List<HybridStoreJobStep> Steps { get; set; }           // job steps

    [IgnoreDataMember]
    public string SafeName
    { 
      get
      {
        var str = Name;
        // Keeps only Unicode letters and digits: "Night copy-2" gives "Nightcopy2". A name made
        // only of other characters gives "".
        if (String.IsNullOrEmpty(str) || str == null)
          return string.Empty;

        StringBuilder sb = new StringBuilder(str.Length);
        for (int i = 0; i < str.Length; i++)
        {
          char c = str[i];
          if (Char.IsLetterOrDigit(c))
            sb.Append(c);
        }

        return sb.ToString();
      }
    }
  }
}
