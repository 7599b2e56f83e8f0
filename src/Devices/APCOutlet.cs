/*
 * Represents one numbered outlet on an APC strip as a relay device, turning requests to open or
 * close it into on or off commands through the owning CPLLCAPC controller. The controller pushes
 * status back through updateStatus after each poll or accepted command, and uses its return value
 * to decide whether to report a change to listeners.
 */
using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel;
using Crestron.DeviceDrivers.EntityModel;

namespace SOLNOTEC.Devices
{
    public class APCOutlet : SOLNOTECRelayDevice
    {
		//======================================================================
		#region Constructors

		public APCOutlet(CPLLCAPC controller, int number)
        {
            Controller = controller;
            Number = number;

            // The ID and the starting name both come from the outlet number, so outlet 3 starts as
            // "APC-3" until a poll supplies the name the strip reports.
            ID = $"APC-{number}";
            Name = $"APC-{number}";
            Manufacturer = "APC";

            hasTransition = false;
        }

        #endregion Constructors

        //======================================================================
        #region Properties

        /// <summary>
        /// Controller.  This must be defined.
        /// </summary>
        public CPLLCAPC Controller { get; private set; }

        #endregion Properties

        //======================================================================
        #region Behaviors

        public override void setClose()
        {
            onConsole?.Invoke($"Setting off {Number}");

            Controller.setOutlet(Number, false);
        }

        public override void setOpen()
        {
            onConsole?.Invoke($"Setting on {Number}");

            Controller.setOutlet(Number, true);
        }

        /// <summary>
        /// Update the status.
        /// </summary>
        internal bool updateStatus(bool b, string e)
        {
            onConsole?.Invoke($"Outlet {Number} {b} {e}");
            // A change means the on state differs, or a non-empty name differs from the current
            // Name; for example, isOn false with b true returns true.
            bool f = isOn != b || (!string.IsNullOrEmpty(e) && e != Name);
            isOn = b;
            // On maps to opened and off to closed, matching setOpen turning the outlet on and
            // setClose turning it off.
            state = b ? SOLNOTECMoveState.opened : SOLNOTECMoveState.closed;
            // An empty name keeps the current Name, so callers can pass the existing Name to
            // update only the state.
            if (!string.IsNullOrEmpty(e)) { Name = e; }
            return f;
        }

        #endregion Behaviors
    }
}
