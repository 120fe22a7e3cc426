using Telratro.Core.Business;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telratro.Utils.IO;

namespace Telratro.Business
{
    internal static class LinkedListExtensions
    {
        /// <summary>
        /// Walks the nodes lazily. Callers that remove nodes must materialize the sequence first,
        /// as Add does with ToList.
        /// </summary>
        public static IEnumerable<LinkedListNode<T>> Nodes<T>(this LinkedList<T> list)
        {
            var node = list.First;
            while (node != null)
            {
                yield return node;
                node = node.Next;
            }
        }
    }

    /// <summary>
    /// All access to the list and to the current node goes through _syncLock, and the handles share
    /// that lock. The list is kept in execution order, and GetNext hands out the first due step.
    /// </summary>
    public class SyncQueueManager : ISyncQueueManager
    {
        private readonly LinkedList<ISyncAction> _actions;
        private readonly object _syncLock = new object();
        private LinkedListNode<ISyncAction> _currentNode;
        private static readonly ILog _log = LogManager.GetLogger(typeof(SyncQueueManager));

        public SyncQueueManager()
        {
            _actions = new LinkedList<ISyncAction>();
        }

        public bool Add(ISyncAction action)
        {
            lock (_syncLock)
            {
                // when a RenameOrMoveRemoteAction is received, if when directory is renamed, we didnt know the
                // it's remote id, we set it to 0 and we discard the action. But it's important to keep the destination path
                // so we update the queued upload actions with the destination path
                if ((action is RenameOrMoveRemoteAction) && (action.Item.Id == 0))
                {
                    var renameAction = (RenameOrMoveRemoteAction)action;
                    // Looks for the latest queued rename whose destination is this rename's old
                    // path. That is a chained rename, and its known Id can be reused.
                    var chainedRename = _actions.OfType<RenameOrMoveRemoteAction>().LastOrDefault(a => PathHelper.PathComparer.Equals(renameAction.OldRelativePath, a.Item.RelativePath));
                    if (chainedRename != null && chainedRename.Item.Id > 0)
                    {
                        renameAction.Item.Id = chainedRename.Item.Id;
                    }
                    else {
                        // No Id is known, so the rename itself is discarded. Pending uploads at
                        // the old path are redirected to the new name and parent so they still
                        // land in the right place.
                        var uploadsToRedirect = _actions.Nodes().Where(node => (PathHelper.PathComparer.Equals(renameAction.OldRelativePath, node.Value.Item.RelativePath)) && node.Value is UploadAction).Select(node => (UploadAction)node.Value).ToList();
                        foreach (UploadAction a in uploadsToRedirect)
                        {
                            a.UpdateNameAndParent(action.Item.Name, action.Item.RelativePath, action.Item.ParentId);
                            a.RetryTime = null; // we also need to remove retry action because it will be executed sooner otherwise
                        }
                        
                        return false;
                    }
                }

                // Every queued step for the same path, in queue order. Only the last of them takes
                // part in the merge rules below.
                var previousActions = _actions.Nodes().Where(a => PathHelper.PathComparer.Equals(action.Item.RelativePath, a.Value.Item.RelativePath))
                    .ToList();

                var currentNode = _currentNode;
                if (currentNode != null)
                {

                    var currentAction = currentNode.Value;
                    if (IsCurrentAction(action, currentAction))
                    {
                        // If it's the same action, and it's just a retry action, let it go through
                        if (action != currentAction || action.RetryTime == null)
                        {
                            _log.DebugFormat("Discarding action {0} because it's the same as the currently executing action", action.DebugDescription);
                            return false;
                        }
                    }
                }
                if (previousActions.Count == 0)
                {
                    // There is nothing previously in the queue about this sync item ?
                    _log.DebugFormat("Enqueuing action {0}", action.DebugDescription);
                    _actions.AddLast(action);
                    return true;
                }
                // We currently only take the last action into account
                var prev = previousActions.Last();
                var queuedAction = prev.Value;

                if ((action.Kind == SyncActionKind.Transfer) && (queuedAction.Kind == SyncActionKind.Transfer))
                {
                    // new action is a transfer and we already have one planned too !
                    // Do we want to have incoming/outgoing ? or just one transfer action and the
                    // SyncResolution is done later ? The good aspect of the 2 actions system is : easier for testingà

                    if (queuedAction.Direction != action.Direction) {  // opposite direction
                                                                  //conflicting situation !
                                                                  // what if both files are similar ?

                        if (SyncItemEqualityComparer.Default.Equals(action.Item, queuedAction.Item))
                        {
                            // both files are the same, we can just let go
                            var queuedItem = queuedAction.Item;
                            // Keeps a known remote Id when the queued item never had one.
                            // Replacing the queued step with the no-op would otherwise lose it.
                            if (queuedItem.Id == 0) queuedItem.Id = action.Item.Id;

                            action = new NoopAction(queuedItem);
                            // we still want to go to the place in code where we will replace queued action with the new one.
                        }
                        else
                        {
                            //if incoming
                            if (action.Direction == SyncActionDirection.ToLocal)
                            {
                                // file already present locally and not in database, that mean local file has been added since last sync... 
                                // Safest way to deal with it is, to rename the file locally and add the file in queue that was already planned by remote

                                if (action.Item.IsDirectory) { // we cannot rename directories yet because it would trigger a file rename for each file
                                    // Directory conflicts are dropped here. Renaming a directory
                                    // would set off a rename for every file inside it.
                                    return false;
                                }

                                // Captured before RenameForConflict. The queued and new items may
                                // share state that the call changes.
                                var oldPath = queuedAction.Item.RelativePath; // copy because new method will update the properties
                                var previousPath = queuedAction.Item.ToString();
                                // The queued upload takes the conflict name; the rename keeps the
                                // incoming item's id and moves the local file to that name.
                                queuedAction.RenameForConflict();
                                var renameAction = new RenameOrMoveLocalAction(action.Item.Clone(), oldPath) { Cause = "Conflict" };
                                renameAction.UpdateNameAndParent(queuedAction.Item.Name, queuedAction.Item.RelativePath, queuedAction.Item.ParentId);
                                _log.DebugFormat("Conflict detected; local file {0} will be renamed to {1}", previousPath, queuedAction.Item);
                                // The rename goes before the queued step, so the local file is
                                // moved aside before that step runs. The conflicting incoming step
                                // goes to the end.
                                _actions.AddBefore(prev, renameAction);
                                // the queued action is kept, because if remote can't manage the file right away,
                                // it needs it on local side
                                _actions.AddLast(action);

                                return true;
                                }

                            else
                            {
                                // new action is outgoing
                                // we prefer keeping newer file and renaming the older one to .conflict
                                // but first we rename to final .conflict.file name to keep it.

                                if (!action.Item.IsDirectory)
                                {
                                    var oldPath = queuedAction.Item.RelativePath;
                                    var previousPath = queuedAction.Item.ToString();
                                    action.RenameForConflict();
                                    // Built from the queued item, so the rename keeps its id, and
                                    // given the conflict name, so the local file is moved there
                                    // before it is uploaded.
                                    var renameAction = new RenameOrMoveLocalAction(queuedAction.Item.Clone(), oldPath) { Cause = "Conflict" };
                                    renameAction.UpdateNameAndParent(action.Item.Name, action.Item.RelativePath, action.Item.ParentId);
                                    _log.DebugFormat("Conflict detected; local file {0} will be renamed to {1}", previousPath, action.Item);

                                    _actions.AddBefore(prev, renameAction); // first, rename it
                                    // Both steps go in front of the queued one, in the order
                                    // rename then transfer. The queued step stays in place
                                    // afterwards.
                                    _actions.AddBefore(prev, action); // then queue download of remote file

                                    return true;
                                }
                            }
                        }
                    }
                    // Reached for same-direction transfers, for identical opposite transfers (now
                    // a no-op), and for outgoing directory conflicts. The newer step replaces the
                    // queued one at the end of the queue.
                    _log.DebugFormat("There is already a transfer action in the queue for {0}, replace it with the new one", action.Item);
                    _actions.Remove(prev);
                    _log.DebugFormat("Enqueuing action {0}", action.DebugDescription);
                    _actions.AddLast(action);

                    return true;
                }
                else if ((action.Kind == SyncActionKind.Delete) && (queuedAction.Kind == SyncActionKind.Transfer))
                {
                    // new action is a deletion and we already have a transfer in the queue !
                    if (action.Direction == queuedAction.Direction)
                    {
                        _log.DebugFormat("Discarding action {0}, because of incoming delete", action.DebugDescription);
                        //queued action is a transfer, but incomming (same direction) is delete => ignore transfer
                        _actions.Remove(prev);
                        _log.DebugFormat("Enqueuing action {0}", action.DebugDescription);
                        _actions.AddLast(action);
                        return true;
                    }
                    else
                    {
                        // delete is to do, but item is incoming from other side.
                        // We avoid the case : action will delete a file, incoming will add a file
                        _log.DebugFormat("Discarding action {0}, because item has just been transferred from the other side", action.DebugDescription);
                        // A delete against an item that is arriving from the other side is
                        // dropped, so one side does not delete a file while the other adds it.
                        return false;
                    }
                }
                else if ((action.Kind == SyncActionKind.Transfer) && (queuedAction.Kind == SyncActionKind.Delete)
                       && (action.Direction == queuedAction.Direction))
                {
                    // new action is a transfer while a delete was planned for the same direction !
                    _log.DebugFormat("Discarding action {0}, because of incoming transfer of the same file", queuedAction.DebugDescription);

                    // Queued download over server that has been removed (probably because user renamed item.)
                    _actions.Remove(prev);
                    _log.DebugFormat("Enqueuing action {0}", action.DebugDescription);
                    _actions.AddLast(action);
                    return true;
                }

                //final case Delete and Delete or Transfering or rename
                //final case Transfer and Rename => too complex, and doing nothing do beter
                else if ((action.Kind == SyncActionKind.Transfer) && (queuedAction.Kind == SyncActionKind.Rename || queuedAction.Kind == SyncActionKind.Move)
                    && (action.Direction == queuedAction.Direction))
                 {
                    // Queued download over server that has been renamed
                    // Option that limits complexity and reduce network usage
                    _log.DebugFormat("Enqueuing action {0}", action.DebugDescription);
                    // The queued rename or move is kept and the transfer is queued after it, so
                    // the rename runs first.
                    _actions.AddLast(action);
                    return true;
                }
                // Every other pairing, such as delete after delete, or a transfer against a rename
                // in the other direction, is dropped and the queue is left unchanged.
                _log.DebugFormat("Discarding action {0}", action.DebugDescription);
                return false;
            }
        }




        private bool IsCurrentAction(ISyncAction action, ISyncAction currentAction)
        {
            // If the actions are not about the same item, it is definitely not the same action
            if (!PathHelper.PathComparer.Equals(currentAction.Item.RelativePath, action.Item.RelativePath))
            {
                return false;
            }
            // Paths match, so kind and direction decide. The item's Id is not compared.
            return (currentAction.Kind == action.Kind) && (currentAction.Direction == action.Direction);
        }

        public ISyncQueueHandle GetNext()
        {
            lock (_syncLock)
            {
                var node = _actions.First;        
                // Skips leading steps whose RetryTime is still in the future, so a step waiting to
                // retry does not block later due steps. A null RetryTime is always due. Returns
                // null when the queue is empty or every step is waiting.
                while(node != null && node.Value.RetryTime != null && node.Value.RetryTime > DateTime.UtcNow)
                {
                    node = node.Next;
                }
                if (node != null)
                {
                    _log.DebugFormat("Returning queue handle for {0}", node.Value.DebugDescription);
                    // Add reads this to drop a new step that matches the one now running. The
                    // handle's dispose callback clears it again.
                    _currentNode = node;
                    return new SyncQueueHandle(node, _syncLock, ClearCurrentNode);
                }
                return null;
            }
        }

        private void ClearCurrentNode() {
            lock (_syncLock)
            {
                _currentNode = null;
            }
        }

        public int Count
        {
            get
            {
                lock (_syncLock)
                {
                    return _actions.Count;
                }
            }
        }

        public void Clear()
        {
            lock(_syncLock)
            {
                _actions.Clear();
            }
        }

        /// <summary>
        /// Exposed so callers can group several queue operations under the same lock the queue uses
        /// itself.
        /// </summary>
        public object SyncLock
        {
            get
            {
                return _syncLock;
            }
        }

        // Manage queue after a directory was renamed locally, so that next actions are still valid
        public void UpdateActionsForDirectoryRenamed(string oldRelativePath, string newRelativePath, Func<ISyncAction, bool> predicate)
        {
            lock (_syncLock)
            {
                foreach (var action in _actions)
                {
                    // The predicate lets the caller limit which descendant steps get their paths
                    // rewritten.
                    if (PathHelper.IsDescendantOf(action.Item.RelativePath, oldRelativePath)
                        && predicate(action))
                    {

                        action.UpdateForDirectoryRenamed(oldRelativePath, newRelativePath);
                    }
                }
            }
        }

		/// <summary>
		/// Wraps one queued node. Disposing it removes the node and clears the manager's current
		/// node, so each handle must be disposed exactly once after its step is done.
		/// </summary>
		public class SyncQueueHandle : ISyncQueueHandle
		{

            private readonly LinkedListNode<ISyncAction> _node;
			private readonly object _syncLock;
            private readonly Action _disposeAction;

            internal SyncQueueHandle(LinkedListNode<ISyncAction> node, object syncLock, Action disposeAction)
            {
                _node = node;
                _syncLock = syncLock;
                _disposeAction = disposeAction;
            }

            public ISyncAction Action => _node.Value;

            public bool Dequeue()
			{
				lock (_syncLock)
				{
					// List is null once the node has been removed, either by an earlier Dequeue or
					// by Add merging or replacing it. That makes Dequeue idempotent, and Dispose
					// after an explicit Dequeue is harmless.
					var list = _node.List;
					if (list != null)
					{
						_log.DebugFormat("Dequeuing action {0}", _node.Value.DebugDescription);
						list.Remove(_node);
						return true;
					}
				}
				return false;
			}

			public void Dispose()
			{
				// Disposing always removes the step, whether it succeeded or not. A step that
				// should run again has to be added again by the caller.
				Dequeue();
                _disposeAction?.Invoke();
			}
		}
	}

}
