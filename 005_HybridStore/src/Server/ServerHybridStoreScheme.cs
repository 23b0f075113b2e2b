/*
 * Wraps a scheme and splits its locations into required ones (saved Immediately) and optional ones
 * (Enqueue), each sorted by ascending Priority. Locations with any other save type end up in
 * neither array. The constructor also sets two flags from the split. AllOptional is true when
 * nothing is required. Optional is true when required and optional locations are mixed, or when
 * there is more than one optional location.
 */
using HybridStore.API;
using HybridStore.API.Config;
using System;
using System.Linq;

namespace HybridStore.Server
{
    class ServerHybridStoreScheme : HybridStoreScheme
    {
        public Location[] RequiredLocations;
        public Location[] OptionalLocations;

        public bool AllOptional
        {
            get;
            private set;
        }

        public bool Optional
        {
            get;
            private set;
        }

        public ServerHybridStoreScheme(HybridStoreScheme scheme)
        {
            this.SchemeId = scheme.SchemeId;
            this.Name = scheme.Name;
            this.SkipForExistingFile = scheme.SkipForExistingFile;
            this.MinRetentionDays = scheme.MinRetentionDays;
            this.Locations = scheme.Locations;

            // Locations was already copied above, so the check happens after the copy. A null list
            // throws ConfigIntegrityError.
            if (scheme.Locations == null)
            {
                throw new HybridStoreException(HybridStoreStatus.ConfigIntegrityError, $"The scheme '{scheme.Name}' (Id: {scheme.SchemeId}) has no locations!");
            }

            // locations per priority and type
            Location[] requLocations = scheme.Locations.Where(x => x.Type == LocationSaveType.Immediately).OrderBy(x => x.Priority).ToArray();
            Location[] optionalLocations = scheme.Locations.Where(x => x.Type == LocationSaveType.Enqueue).OrderBy(x => x.Priority).ToArray();

            // Examples: one Immediately and one Enqueue gives Optional true and AllOptional false.
            // A single Enqueue location gives AllOptional true and Optional false. Two Enqueue
            // locations set both to true.
            this.AllOptional = requLocations.Length == 0;
            if (requLocations.Length > 0 && optionalLocations.Length > 0)
            {
                this.Optional = true;
            }

            if (optionalLocations.Length > 1)
            {
                this.Optional = true;
            }

            this.RequiredLocations = requLocations;
            this.OptionalLocations = optionalLocations;
        }
    }
}
