/*
 * Contract for objects that may take a back action, returning whether they consumed it.
 */
namespace RalsaVik.Navigation {
    public interface IBackable {
        bool ConsumeBack();
    }
}
