/*
 * Four plain property classes with no attributes or logic. RgScan pairs track and album ids with
 * start, duration and path, all kept as strings. RgInfo holds integer Gain, Max and hv values with
 * a short Status, a FromTags integer and scan text for one track. RgInfoSaveRequest sends an array
 * of RgInfo under an SID string, and RgRequest carries the SID alone.
 */
namespace Syvolio.HomeDJ.ServiceModel.Rg
{
    public class RgScan
    {
        public long TrackId
        {
            get;
            set;
        }

        public int AlbumId
        {
            get;
            set;
        }

        public string Start
        {
            get;
            set;
        }

        public string Dur
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }
    }

    public class RgInfo
    {

        public long TrackId
        {
            get;
            set;
        }

        public int AlbumId
        {
            get;
            set;
        }

        public int Gain
        {
            get;
            set;
        }

        public int Max
        {
            get;
            set;
        }

        public int hv
        {
            get;
            set;
        }

        public short Status
        {
            get;
            set;
        }

        public int FromTags
        {
            get;
            set;
        }

        public string ScanText
        {
            get;
            set;
        }
    }

    public class RgInfoSaveRequest
    {
        public string SID
        {
            get;
            set;
        }

        /// <summary>
        /// No null or length checks are made here; an empty or null array is passed on as is.
        /// </summary>
        public RgInfo[] Info
        {
            get;
            set;
        }
    }

    public class RgRequest
    {
        public string SID
        {
            get;
            set;
        }
    }

}
