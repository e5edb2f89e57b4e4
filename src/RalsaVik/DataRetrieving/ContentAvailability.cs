/*
 * States of card content; presenters wait for OnUpdated until content is Assigned.
 */
namespace RalsaVik.DataRetrieving {
    public enum ContentAvailability {
        Missing = 0,
        Downloading = 1,
        Failed = 2,
        Cached = 3,
        Assigned = 4
    }
}
