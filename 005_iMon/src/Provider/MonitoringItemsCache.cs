/*
 * Keeps a thread-safe map from component Id to MonitoringItem, the stored view of each component.
 * Update creates or refreshes an item from a component and appends a status only when it changes.
 * AddMessage and AddError append only to items that already exist. Each of the three lists is
 * capped at 100 entries by dropping the oldest entry.
 */
using iMon.Provider.Common;
using iMon.Provider.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace iMon.Provider
{
    internal class MonitoringItemsCache
    {
        private ConcurrentDictionary<Guid, MonitoringItem> _cache = new ConcurrentDictionary<Guid, MonitoringItem>();
        private const int _maxStatusesCount = 100;
        private const int _maxMessagesCount = 100;
        private const int _maxErrorsCount = 100;
        public MonitoringItem Update(IMonitoringComponent mc)
        {
            MonitoringItemStatus status;
            MonitoringItem result = null;
            try
            {
                // A null status prints as an empty string, which fails to parse, so updates record
                // Unavailable. The factory, by contrast, records no status at all for null.
                if(!Enum.TryParse(mc.MonitoringStatus.ToString(), out status))
                {
                    status = MonitoringItemStatus.Unavailable;
                }
                // The factory runs on every call, even when the entry already exists and the
                // result is discarded.
                // Update delegates can run on several threads at once for one entry, so each
                // change of an item, and each read of one in GetAll's callers, holds its lock.
                result = _cache.AddOrUpdate(mc.Id, ItemCacheFactory(mc), (id, cacheItem) =>
                {
                    lock (cacheItem)
                    {
                        cacheItem.Name = mc.Name;
                        cacheItem.Folder = mc.Folder;

                        // A status is appended only when the list is empty or the last status
                        // differs, so updates with A, A, B leave [A, B].
                        if (cacheItem.Status.Count > 0 && cacheItem.Status.Last().Status != status || cacheItem.Status.Count == 0)
                        {
                            cacheItem.Status.Add(new ComponentStatus() { Status = status });
                            // The 101st entry pushes out the oldest one, keeping at most 100.
                            if (cacheItem.Status.Count > _maxStatusesCount)
                            {
                                cacheItem.Status.RemoveAt(0);
                            }
                        }
                        cacheItem.UpdateDate = DateTime.Now;
                        // The snapshot taken by ToList keeps iteration stable while the component
                        // writes its dictionary. Existing keys are overwritten and missing ones
                        // are kept.
                        foreach (var p in mc.MonitoringProps.ToList())
                        {
                            cacheItem.Properties[p.Key] = p.Value;
                        }
                        // A component with no parent leaves the stored parent unchanged rather
                        // than clearing it.
                        if (mc.Parent != null)
                            cacheItem.Parent = mc.Parent.Id;

                        return cacheItem;
                    }
                });
            }
            catch (Exception)
            {}

            return result;
        }

        private MonitoringItem ItemCacheFactory(IMonitoringComponent mc)
        {
            List<ComponentStatus> status = new List<ComponentStatus>();
            // A null status gives an empty list, which the next Update fills with Unavailable.
            if (mc.MonitoringStatus != null)
                status.Add(new ComponentStatus() { Status = (MonitoringItemStatus)(mc.MonitoringStatus) });

            return new MonitoringItem()
            {
                Id = mc.Id,
                Name = mc.Name,
                Properties = mc.MonitoringProps,
                UpdateDate = DateTime.Now,
                Folder = mc.Folder,
                Status = status,
                Parent = mc.Parent?.Id
            };
        }

        public MonitoringItem AddMessage(Guid componentId, string message)
        {
            // An unknown id returns null and drops the message; an entry must first be created by
            // Update.
            MonitoringItem item = GetById(componentId);
            if (item == null)
                return null;

            return _cache.AddOrUpdate(componentId, item, (id, cacheItem) =>
            {
                lock (cacheItem)
                {
                    cacheItem.Messages.Add(new ComponentLogMessage() { Message = message });
                    if (cacheItem.Messages.Count > _maxMessagesCount)
                    {
                        cacheItem.Messages.RemoveAt(0);
                    }

                    return cacheItem;
                }
            });
        }

        public MonitoringItem AddError(Guid componentId, string errMsg)
        {
            // As with messages, an unknown id returns null and the error is not stored.
            MonitoringItem item = GetById(componentId);
            if (item == null)
                return null;

            return _cache.AddOrUpdate(componentId, item, (id, cacheItem) =>
            {
                lock (cacheItem)
                {
                    cacheItem.Errors.Add(new ComponentLogMessage() { Message = errMsg });
                    if (cacheItem.Errors.Count > _maxErrorsCount)
                    {
                        cacheItem.Errors.RemoveAt(0);
                    }
                    return cacheItem;
                }
            });
        }

        public List<MonitoringItem> GetAll()
        {
            // A new list, but it holds the same item objects the cache holds.
            return _cache.Values.ToList();
        }

        public MonitoringItem GetById(Guid id)
        {
            _cache.TryGetValue(id, out var result);
            return result;
        }

        public void UpdateParent(Guid id, Guid parentId)
        {
            MonitoringItem item = GetById(id);
            // An unknown id is ignored.
            if (item != null)
            {
                item.Parent = parentId;
            }
        }

        public void Remove(Guid id)
        {
            // Removing an id that is absent does nothing.
            _cache.TryRemove(id, out var _);
        }
    }
}
