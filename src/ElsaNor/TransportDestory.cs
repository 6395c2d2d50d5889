namespace ElsaNor
{
    public partial class Transport
    {
        /// <summary>
        /// Stops relaying the characteristic's values and leaves the manager's status events.
        /// </summary>
        public void Destory()
        {
            bindedCharacteristic.ValueChanged -= valueChange;
            deviceManager.StatusChanged -= deviceConnState;
        }
    }
}
