/*
 * Tracks whether a data set is unlocked, locked by this instance, or locked by someone else, and
 * keeps that status in step with the container. LockDataset and UnlockDataset ask the
 * IFdtContainer to change the lock for the stored system tag and update the status from its
 * answer. OnLockDataSet and OnUnLockDataSet are notifications that change only the local status.
 * IsDataSetLocked reads that status.
 */
using Jigfdt.Fdt100;

namespace SOLRELIO.DTM
{
    public class DataSetManager
    {
        private DataSetStatus _DataSetStatus;
        private IFdtContainer _FdtContainer;
        private string _SystemTag;

        public DataSetManager(IFdtContainer fdtContainer, string systemTag)
        {
            if (fdtContainer == null)
            {
                Log.Error("DataSetManager::DataSetManager: IFdtContainer pointer is Null");
                // Returning early leaves _FdtContainer null, so UnlockDataset, and any LockDataset
                // call that reaches the container check, return false.
                return;
            }

            _DataSetStatus = DataSetStatus.DataSetNotLocked;
            _FdtContainer = fdtContainer;
            _SystemTag = systemTag;
        }

        public bool IsDataSetLocked()
        {
            // True only when the status is neither not-locked nor locked-by-others, so a lock held
            // elsewhere reports false here. A foreign lock makes LockDataset fail instead.
            if (_DataSetStatus != DataSetStatus.DataSetNotLocked && DataSetStatus.DataSetLockedByOthers != _DataSetStatus)
            {
                return true;
            }

            return false;
        }

        public bool LockDataset()
        {
            // A repeated lock by the owner does not reach the container, so repeated calls lock it
            // there only once.
            if (DataSetStatus.DataSetLockedByOwn == _DataSetStatus)
            {
                // The Dataset is already locked by Own. return True.
                return true;
            }
            else if (DataSetStatus.DataSetLockedByOthers == _DataSetStatus)
            {
                // The Dataset is locked by Others. return false.
                Log.Error(" DataSetManager::LockDataset: Data Set is Locked by Others. Returning false ");
                return false;
            }

            if (_FdtContainer == null)
            {
                Log.Error(" DataSetManager::LockDataset: FDTContainer pointer is NULL.");
                return false;
            }

            bool retValue = _FdtContainer.LockDataSet(_SystemTag);

            if (retValue)
            {
                _DataSetStatus = DataSetStatus.DataSetLockedByOwn;
                Log.Debug(" DataSetManager::LockDataset: Locked the Dataset. returning True");
            }
            else
            {
                // A refused lock leaves the status as not-locked rather than recording another
                // owner.
                _DataSetStatus = DataSetStatus.DataSetNotLocked;
                Log.Error(" DataSetManager::LockDataset: Failed Locking the Data Set. returning false");
            }

            return retValue;
        }

        public bool UnlockDataset()
        {
            if (_FdtContainer == null)
            {
                Log.Error(" DataSetManager:UnlockDataset: FDTContainer pointer is NULL.");
                return false;
            }

            // The container is asked to unlock even when this instance holds no lock. The status
            // changes only if the container agrees, so a failed unlock keeps the previous state.
            bool retValue = _FdtContainer.UnlockDataSet(_SystemTag);

            if (retValue)
            {
                _DataSetStatus = DataSetStatus.DataSetNotLocked;
                Log.Debug(" DataSetManager:UnlockDataset: Unlocked the Dataset. returning True");
            }
            else
            {
                Log.Error(" DataSetManager:UnlockDataset: Failed Unlocking the Data Set. returning false");
            }

            return retValue;
        }

        public bool OnLockDataSet(string systemTag, string userName)
        {
            // While this instance holds the lock, another party's request is refused with false
            // and the status stays locked-by-own.
            if (_DataSetStatus == DataSetStatus.DataSetLockedByOwn)
            {
                Log.Debug("DataSetManager::OnLockDataSet: Dataset locked by another instance, It is not possible other to access dataset without my permission");
                return false;
            }
            else
            {
                // Otherwise the request is granted and recorded, which makes later LockDataset
                // calls fail until OnUnLockDataSet arrives.
                _DataSetStatus = DataSetStatus.DataSetLockedByOthers;
                return true;
            }
        }

        public bool OnUnLockDataSet(string systemTag, string userName)
        {
            // Resets to not-locked whatever the current status is, including locked-by-own.
            _DataSetStatus = DataSetStatus.DataSetNotLocked;
            Log.Debug(" DataSetManager:OnUnLockDataSet: Changed to DatasetStatus.DatasetNotLocked.");
            return true;
        }
    }
}
