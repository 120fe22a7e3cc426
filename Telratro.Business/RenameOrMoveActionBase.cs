/*
 * Serves as the shared base for actions that change an item's path. It keeps the previous relative
 * path, classifies the change once in the constructor, and adds the old name and folder to the
 * history entry that SyncAction builds.
 */
using Telratro.Core.Business;
using LongPath = Pri.LongPath;

namespace Telratro.Business
{
    internal abstract class RenameOrMoveActionBase : SyncAction
    {
        protected RenameOrMoveActionBase(SyncItem item, string oldRelativePath)
            : base(item)
        {
            _oldRelativePath = oldRelativePath;
            string dirPath = LongPath.Path.GetDirectoryName(Item.RelativePath);
            string oldDirPath = LongPath.Path.GetDirectoryName(OldRelativePath);
            // Directory parts are compared as plain strings. "a/x.txt" coming from "a/y.txt" is a
            // Rename, while "b/x.txt" coming from "a/x.txt" is a Move, and so is a change of both
            // folder and name.
            _isMove = dirPath != oldDirPath;
            _kind = _isMove ? SyncActionKind.Move : SyncActionKind.Rename;
        }

        public string OldRelativePath => _oldRelativePath;

        public override SyncActionKind Kind => _kind;

        public override HistoryEntry CreateHistoryEntry()
        {
            var historyEntry = base.CreateHistoryEntry();
            historyEntry.OldName = LongPath.Path.GetFileName(OldRelativePath);
            historyEntry.OldDirectoryName = LongPath.Path.GetDirectoryName(OldRelativePath);
            return historyEntry;
        }

        public bool IsMove => _isMove;

        private readonly SyncActionKind _kind;
        private readonly bool _isMove;
        private readonly string _oldRelativePath;
    }
}
