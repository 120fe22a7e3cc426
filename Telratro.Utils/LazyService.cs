namespace Telratro.Utils
{
    /// <summary>
    /// Resolves a service from <see cref="ServiceLocator.Instance"/> on first use and keeps it.
    /// While the service is not registered, each access tries again.
    /// </summary>
    public class LazyService<T> where T : class
    {
        private readonly string _name;
        private T _value;

        public LazyService(string name = null)
        {
            _name = name;
        }

        /// <summary>
        /// The service, or null while it is not registered.
        /// </summary>
        public T Value
        {
            get
            {
                if (_value == null)
                {
                    _value = ServiceLocator.Instance.GetService<T>(_name);
                }
                return _value;
            }
        }
    }
}
