/*
 * Exposes one AppEventAggregator through a static Instance, which is set each time this class is
 * constructed and stays null until then.
 */
namespace SYDENOR.Common
{
    public class AppEventAggregatorFactory
    {
        private static AppEventAggregator _appEventAggregator;

        public AppEventAggregatorFactory(AppEventAggregator appEventAggregator)
        {
            _appEventAggregator = appEventAggregator;
        }

        public static AppEventAggregator Instance
        {
            get { return _appEventAggregator; }
        }
    }
}
