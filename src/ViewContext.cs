/*
 * A named screen context compared by name rather than by reference, with four predefined
 * instances. Equals, GetHashCode and the operators all use the name, so new ViewContext("Any")
 * equals ViewContext.Any.
 */
namespace Mvvm.Core
{
    public class ViewContext
    {
        private readonly string _name;

        public static readonly ViewContext Any = new ViewContext("Any");
        public static readonly ViewContext Application = new ViewContext("Application");
        /// <summary>
        /// The field name and the stored name differ, so CleanOnMain prints and compares as
        /// "CleanMain".
        /// </summary>
        public static readonly ViewContext CleanOnMain = new ViewContext("CleanMain");
        public static readonly ViewContext None = new ViewContext("None");

        public ViewContext(string name)
        {
            _name = name;
        }

        protected bool Equals(ViewContext other)
        {
            // Precondition: other is not null, which the public Equals checks first.
            return string.Equals(_name, other._name);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ViewContext) obj);
        }

        public override int GetHashCode()
        {
            return (_name != null ? _name.GetHashCode() : 0);
        }

        public override string ToString()
        {
            return $"{_name}";
        }

        public static bool operator ==(ViewContext left, ViewContext right)
        {
            // Calls the static object.Equals, which handles nulls before the override, so null ==
            // null is true and the operator doesn't recurse into itself.
            return Equals(left, right);
        }

        public static bool operator !=(ViewContext left, ViewContext right)
        {
            return !Equals(left, right);
        }
    }
}
