/*
 * Keeps ProfileStatus entries keyed by profile id and persists them through Serializer as
 * ProfileStatus.json in the app data folder. Instances come only from Load, which falls back to an
 * empty set. Every add, update or removal writes the whole dictionary back at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AEPShared
{
    public class ProfileStatusses
    {
        private const string cFileName = "ProfileStatus.json";
        public Dictionary<int, ProfileStatus> Dict { get; set; } = new Dictionary<int, ProfileStatus>();


        private ProfileStatusses()
        {
        }

        public static ProfileStatusses Load()
        {
            new Serializer(AppData.GetAppDataPath(cFileName)).Load<ProfileStatusses>(out var value);
            // Serializer leaves value null when neither the file nor its backup can be read, so a
            // missing file starts an empty set.
            return value ?? new ProfileStatusses();
        }

        public void Save()
        {
            new Serializer(AppData.GetAppDataPath(cFileName)).Save(this);
        }

        public void RemoveNonExistingProfiles()
        {
            Profiles profiles = null;
            try
            {
                profiles = Profiles.Load();
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
                return;
            }

            // A failed or empty profile load returns without touching Dict, so statuses are not
            // wiped just because profiles could not be read.
            if (profiles == null || !profiles.List.Any())
            {
                return;
            }

            HashSet<int> existingProfileIds = new HashSet<int>(profiles.List.Select(p => p.Id));
            // Example: profiles 1 and 3 exist and Dict holds 1, 2 and 3, so only 2 is removed.
            // ToList is needed because removing entries while enumerating Dict would throw.
            var profileIdsToRemove = Dict.Where(ps => !existingProfileIds.Contains(ps.Key)).Select(ps => ps.Key).ToList();

            if (profileIdsToRemove.Count > 0)
            {
                profileIdsToRemove.ForEach(profileId => Dict.Remove(profileId));
                Save();
            }
        }

        public void AddOrUpdateRegularlyProcessed(int profileId)
        {
            if (!Dict.ContainsKey(profileId))
            {
                Dict.Add(profileId, new ProfileStatus { ProfileId = profileId });
            }
            Dict[profileId].LastApplicationTime = DateTime.Now;
            Save();
        }

        public void AddOrUpdateSubsequentlyProcessed(int profileId, DateTime from, DateTime to)
        {
            if (!Dict.ContainsKey(profileId))
            {
                Dict.Add(profileId, new ProfileStatus { ProfileId = profileId });
            }
            Dict[profileId].LastCaughtUpTime = DateTime.Now;
            Dict[profileId].CaughtUpFrom = from;
            Dict[profileId].CaughtUpTo = to;
            Save();
        }
    }
}
