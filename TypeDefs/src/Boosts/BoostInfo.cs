/*
 * BoostInfo describes a timed boost: its kind, a coefficient and a duration in seconds. Its start
 * and end times carry XmlIgnore, so XmlSerializer skips them and they are set at run time through
 * SetTimes.
 */
using System;
using System.Xml.Serialization;
using TypeDefs.Utils;

namespace TypeDefs.Boosts {
    [Serializable]
    public class BoostInfo : Serializable<BoostInfo> {
        public BoostID ID { get; set; }
        public float boostCoef { get; set; }
        public int durationSec { get; set; }
        [XmlIgnore]
        public DateTime startTime { get; set; }
        [XmlIgnore]
        public DateTime endTime { get; set; }

        public BoostInfo()
        {
        }

        public BoostInfo(BoostInfo other)
        {
            this.ID = other.ID;
            this.boostCoef = other.boostCoef;
            this.durationSec = other.durationSec;
            this.startTime = other.startTime;
            this.endTime = other.endTime;
        }

        /// <summary>
        /// The start is always reset to the current UTC time, but an end time that is already set
        /// is kept. Otherwise the end is start plus durationSec, so 3600 gives an end one hour
        /// later.
        /// </summary>
        public void SetTimes()
        {
            this.startTime = DateTime.UtcNow;
            if (this.endTime == default(DateTime))
                this.endTime = this.startTime.AddSeconds(this.durationSec);
        }

        public override string ToString()
        {
            return string.Format("BoostInfo: type: {0} coef: {1}", ID, boostCoef);
        }
    }
}
