// Stand-in for the maker's Ixvera.IFace.Persisti: serves each resource from a data file under the
// stand-in settings' PersistDir, one "attribute=value" line per attribute.
using System.IO;
using System.Linq;
using Ixvera.Proglibs.Dus;
using Ixvera.StandIns;

namespace Ixvera.IFace.Persisti
{
    public interface IPersist
    {
        IServerSession RegisterClient(string clientName);
    }

    public interface IServerSession
    {
        IResource GetResourceByPath(string path, out bool found);
        void UnregisterClient();
    }

    public interface IResource
    {
        int GetIntAttribute(int attribute);
    }

    public static class PersistConnector
    {
        public static IPersist Connect()
        {
            return new Persist();
        }

        private class Persist : IPersist, IServerSession
        {
            public IServerSession RegisterClient(string clientName)
            {
                Dus.Trace2("Persist: register client " + clientName);
                return this;
            }

            public IResource GetResourceByPath(string path, out bool found)
            {
                var file = Path.Combine(StandInSettings.GetPath("PersistDir"), path);
                found = File.Exists(file);
                return found ? new Resource(File.ReadAllLines(file)) : null;
            }

            public void UnregisterClient()
            {
                Dus.Trace2("Persist: unregister client");
            }
        }

        private class Resource : IResource
        {
            private readonly string[] _mLines;

            public Resource(string[] lines)
            {
                _mLines = lines;
            }

            public int GetIntAttribute(int attribute)
            {
                return int.Parse(_mLines.First(line => line.StartsWith(attribute + "=")).Substring(attribute.ToString().Length + 1));
            }
        }
    }
}
