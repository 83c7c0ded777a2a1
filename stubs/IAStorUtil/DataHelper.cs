// Stand-in for DataHelper of IAStorUtil, the suite's shared library, which can't be had here: what
// the storage model allows, worked out from the model.
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace IAStorUtil
{
    public static class DataHelper
    {
        /// <summary>
        /// True when a volume of the Recovery RAID level exists.
        /// </summary>
        public static bool RecoveryVolumeOnSystem(SystemData data)
        {
            foreach (VolumeTable volume in data.Volumes)
            {
                RaidLevelTable raidLevel = data.GetRaidLevelById(volume.RaidLevelId);
                if (raidLevel != null && raidLevel.RaidLevel == RaidType.Recovery)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when there are as many free, healthy, non-optical disks as the RAID level needs.
        /// </summary>
        public static bool CanCreateVolumeOfType(SystemData data, RaidLevelTable raidLevel)
        {
            int freeDisks = 0;
            foreach (DiskTable disk in data.Disks)
            {
                if (disk.ArrayId == 0 && !disk.AtapiDevice && disk.Usage == DiskUsage.Available && disk.State == DiskState.Healthy)
                {
                    ++freeDisks;
                }
            }

            return freeDisks >= MinimumDisks(raidLevel.RaidLevel);
        }

        /// <summary>
        /// The same for a RAID level given by its type, which the controller must offer.
        /// </summary>
        public static bool CanSimpleCreateVolumeOfType(SystemData data, RaidType raidType)
        {
            RaidLevelTable raidLevel = data.GetRaidLevelByRaidType(raidType);
            return raidLevel != null && CanCreateVolumeOfType(data, raidLevel);
        }

        /// <summary>
        /// Gives count names, Volume_0000 onwards, that no volume has yet.
        /// </summary>
        public static Collection<string> GenerateVolumeNames(SystemData data, uint count)
        {
            Collection<string> names = new Collection<string>();
            for (int number = 0; names.Count < count; ++number)
            {
                string name = String.Format(CultureInfo.InvariantCulture, "Volume_{0:D4}", number);
                bool taken = false;
                foreach (VolumeTable volume in data.Volumes)
                {
                    taken |= volume.VolumeName == name;
                }

                if (!taken)
                {
                    names.Add(name);
                }
            }

            return names;
        }

        private static int MinimumDisks(RaidType raidType)
        {
            switch (raidType)
            {
                case RaidType.Raid0:
                case RaidType.Raid1:
                case RaidType.Recovery:
                    return 2;

                case RaidType.Raid5:
                    return 3;

                default:
                    return int.MaxValue;
            }
        }
    }
}
