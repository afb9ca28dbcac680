public enum F1EventCode
{
    CurrencyChanged,
    ProfileDataChanged,
    InventoryChanged,
    CardsChanged,
    CardsNotificationsChange,
    LoadoutChanged,
    StoreItemsChanged,
    ShowStoreSection,
    SeriesUnlocked,
    TrackSet,
    QualifyingTyreSelection,
    OpenPitOptions,
    DriverFinished
}
