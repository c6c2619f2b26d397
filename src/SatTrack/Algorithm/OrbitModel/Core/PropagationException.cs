/*
 * Defines the exceptions raised when computing a satellite's position or other quantities fails:
 * PropagationException for the general case, and a sealed DecayException for a satellite that has
 * decayed, carrying its decay time and name. Both offer the usual Exception constructors,
 * including the serialization constructor used by [Serializable] types.
 */
using System;
using System.Runtime.Serialization;

namespace BackgroundControl.SatTrack.Algorithm.OrbitModel.Core
{
    /// <summary>
    /// 卫星位置及其它物理量计算错误的异常。
    /// </summary>
    [Serializable]
    public class PropagationException : Exception
    {
        public PropagationException()
        {
        }

        public PropagationException(string message)
            : base(message)
        {
        }

        public PropagationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected PropagationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// 卫星坠毁错误异常。
    /// </summary>
    [Serializable]
    public sealed class DecayException : PropagationException
    {
        /// <summary>
        /// Set only by the constructor taking a time and a name; the other constructors leave it at
        /// default(DateTime).
        /// </summary>
        private DateTime decayTime;
        /// <summary>
        /// 卫星的坠毁时间。
        /// </summary>
        public DateTime DecayTime
        {
            get { return decayTime; }

            private set { decayTime = value; }
        }

        /// <summary>
        /// Set only by the constructor taking a time and a name; the other constructors leave it
        /// null.
        /// </summary>
        private string satelliteName;
        /// <summary>
        /// 坠落的卫星名称。
        /// </summary>
        public string SatelliteName
        {
            get { return satelliteName; }

            private set { satelliteName = value; }
        }

        public DecayException()
        {
        }

        public DecayException(string message)
            : base(message)
        {
        }

        public DecayException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Calls the parameterless base constructor, so Message is the default text rather than one
        /// built from these values.
        /// </summary>
        public DecayException(DateTime decayTime, string satelliteName)
        {
            this.DecayTime = decayTime;
            this.SatelliteName = satelliteName;
        }

        private DecayException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
