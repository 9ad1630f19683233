// Stand-in for the AR camera SDK, a device that cannot run here: image targets whose status the host
// sets when it says that the camera sees or has lost one, and a data set that is read from its file
// and whose targets the tracker follows once it is activated.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Vuforia
{
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status
        {
            NOT_FOUND,
            DETECTED,
            TRACKED,
            EXTENDED_TRACKED
        }

        public string TrackableName;

        private readonly List<ITrackableEventHandler> m_Handlers = new List<ITrackableEventHandler>();

        public Status CurrentStatus { get; private set; }

        public void RegisterTrackableEventHandler(ITrackableEventHandler trackableEventHandler)
        {
            m_Handlers.Add(trackableEventHandler);
        }

        // The camera's part: the host says that the camera now sees this target, or has lost it.
        public void ChangeStatus(Status newStatus)
        {
            Status previous = CurrentStatus;
            CurrentStatus = newStatus;
            foreach (ITrackableEventHandler handler in m_Handlers.ToList())
            {
                handler.OnTrackableStateChanged(previous, newStatus);
            }
        }
    }

    public static class VuforiaRuntimeUtilities
    {
        public static bool IsVuforiaEnabled()
        {
            return true;
        }
    }

    public class TrackerManager
    {
        public static TrackerManager Instance { get; } = new TrackerManager();

        public T GetTracker<T>() where T : new()
        {
            return new T();
        }
    }

    public class ObjectTracker
    {
        // The targets of every active data set: the only ones that the camera finds.
        public static readonly HashSet<string> ActiveTargets = new HashSet<string>();

        public DataSet CreateDataSet()
        {
            return new DataSet();
        }

        public bool ActivateDataSet(DataSet dataSet)
        {
            ActiveTargets.UnionWith(dataSet.Targets);
            Debug.Log("[camera] tracks " + string.Join(", ", dataSet.Targets));
            return true;
        }
    }

    public class DataSet
    {
        internal readonly List<string> Targets = new List<string>();

        public bool Load(string path, VuforiaUnity.StorageType storageType)
        {
            if (!File.Exists(path))
            {
                Debug.Log("[camera] no data set at " + path);
                return false;
            }
            Targets.AddRange(XDocument.Load(path).Descendants("ImageTarget").Select(t => (string)t.Attribute("name")));
            Debug.Log("[camera] loaded data set " + path + " with targets " + string.Join(", ", Targets));
            return true;
        }
    }

    public static class VuforiaUnity
    {
        public enum StorageType
        {
            STORAGE_ABSOLUTE
        }
    }

    public class VuforiaRenderer
    {
        public enum RendererAPI
        {
            GL_30,
            METAL
        }

        public static VuforiaRenderer Instance { get; } = new VuforiaRenderer();

        public RendererAPI GetRendererAPI()
        {
            return RendererAPI.GL_30;
        }
    }
}
