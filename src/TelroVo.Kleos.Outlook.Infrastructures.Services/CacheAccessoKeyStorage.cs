namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// One cached answer: the group it belongs to and the key it is cached under.
    /// </summary>
    public class CacheAccessoKeyStorage
    {
        private readonly string _groupName;
        private readonly string _patameters;

        public CacheAccessoKeyStorage(string groupName, string patameters)
        {
            _groupName = groupName;
            _patameters = patameters;
        }

        public string GroupName
        {
            get { return _groupName; }
        }

        public string Patameters
        {
            get { return _patameters; }
        }
    }
}
