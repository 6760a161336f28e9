using System;
using System.Collections.Generic;
using System.Linq;

namespace XBMCRemote7.Performance.Cache
{
    public class ImageCacheQueue
    {
        private readonly object _queueMutex = new object();
        private readonly List<ImageCacheWorkItem> _queuedItems = new List<ImageCacheWorkItem>();
        private readonly List<ImageCacheWorkItem> _itemsInProgress = new List<ImageCacheWorkItem>();

        //Fired with the number of queued and in progress items each time it changes
        public event QueueDepthChanged QueueDepthChangedEvent;

        public void AddQueueItem(ImageCacheWorkItem workItem)
        {
            lock (_queueMutex)
            {
                _queuedItems.Add(workItem);
                OnQueueDepthChanged();
            }
        }

        public bool IsWorkItemQueued(Uri imageUri)
        {
            lock (_queueMutex)
            {
                return _queuedItems.Concat(_itemsInProgress).Any(workItem => workItem.ImageUri == imageUri);
            }
        }

        //Hands out each queued item once; it stays in the depth until it is removed
        public ImageCacheWorkItem NextQueueItemOrNull()
        {
            lock (_queueMutex)
            {
                if (_queuedItems.Count == 0)
                {
                    return null;
                }
                var workItem = _queuedItems[0];
                _queuedItems.RemoveAt(0);
                _itemsInProgress.Add(workItem);
                return workItem;
            }
        }

        //Called when the item's download has ended
        public void RemoveQueueItem(Uri imageUri)
        {
            lock (_queueMutex)
            {
                _itemsInProgress.RemoveAll(workItem => workItem.ImageUri == imageUri);
                OnQueueDepthChanged();
            }
        }

        //Raised inside the lock so that the depths arrive in order
        private void OnQueueDepthChanged()
        {
            if (QueueDepthChangedEvent != null)
            {
                QueueDepthChangedEvent(_queuedItems.Count + _itemsInProgress.Count);
            }
        }

        public delegate void QueueDepthChanged(int queueDepth);
    }
}
