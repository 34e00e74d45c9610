namespace HomeCareLogger.Droid {
    public partial class Resource {
        /// <summary>Style Resource</summary>
        public partial class Style {
            static Style() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Style() {
            }
        }
    }
}
