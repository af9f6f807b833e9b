using System;

namespace System
{
    /// <summary>
    /// Holds the IApplication in one static field, so every Mvvm instance and the static Current
    /// share the same application.
    /// </summary>
    public class Mvvm
    {
        /// <summary>
        /// Assigns the shared field directly, so the once-only check in Current's setter does not
        /// apply here.
        /// </summary>
        public Mvvm(IApplication application)
        {
            _application = application;
        }

        static IApplication _application;
        /// <summary>
        /// Should be called only once at the program start, in the main class constructor/initial method!
        /// </summary>
        public static IApplication Current
        {
            get { return _application; }
            set
            {
                // Clearing with null is always allowed, and after that a new value can be set;
                // replacing one non-null value with another throws.
                if (_application != null && value != null)
                {
                    throw new InvalidOperationException("Application has been set previously");
                }

                _application = value;
            }
        }

        public bool IsAdmin => _application.IsAdmin;

        /// <summary>
        /// Attempts to replace the current IApplication instance.
        /// </summary>
        /// <param name="current">The new IApplication instance.</param>
        public static void ForceApplicationUpdate(IApplication current)
        {
            // Replaces the value with no check, even when one is already set.
            _application = current;
        }

    }

}
