/*
 * A serializable settings object that the algo's Init fills and then shares by reference with the
 * data helper, the power steps, the ID check and the program region, so a change made through one
 * is seen by all.
 */
using System;
using AlgoFoundation;
using AlgoInfXDPE1x2xx;
using AlgoI2cDesignInfXDPE;

namespace AlgoInfXDPE1x2xx {
    [Serializable]
    public class AlgoXDPE1x2xxParameters {

        public AlgoI2cDesignXDPE AlgoI2CDesignXdpe;

        public AlgoXDPE1x2xxParameters() {
            AlgoRef = null;
            IsDebug = false;
            DutId = 0;
            JobProcess = 0;
            AlgoI2CDesignXdpe=null;
        }

        public AlgoXDPE1x2xx AlgoRef { get; set; }

        public bool IsDebug { get; set; }

        public int DutId { get; set; }

        public int JobProcess { get; set; }
        public uint DeviceId { get; set; }

        public uint SCPADAddr { get; set; }
    }
}
