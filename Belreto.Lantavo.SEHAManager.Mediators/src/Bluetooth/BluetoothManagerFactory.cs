namespace Belreto.Lantavo.SEHAManager.Mediators.Bluetooth
{
    /// <summary>
    /// Gives the one Bluetooth manager of the program; a disposed manager is replaced on next use.
    /// </summary>
    public static class BluetoothManagerFactory
    {
        private static BluetoothManager current;

        private static object syncRoot = new object();

        public static BluetoothManager Current
        {
            get
            {
                lock (syncRoot)
                {
                    // A disposed manager is replaced under the lock, so two threads never both
                    // build one. Code still holding the old reference keeps a disposed manager.
                    if (current == null || current.IsDisposed)
                    {
                        current = new BluetoothManager();
                    }
                    return current;
                }
            }
        }
    }
}
