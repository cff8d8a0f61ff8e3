/*
 * Declares two composite presentation events, AssayFileUpdateEvent and PriceImportFileEvent, each
 * carrying a string payload, so publishers and subscribers can exchange them through an
 * IEventAggregator.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using BelneLia.AspenFeedstockAssayManager.UI.Infrastructure;
using BelneLia.AspenFeedstockAssayManager.Infrastructure;

namespace ExternalAssayParser
{
    #region AFAM EVENTS

    public class AssayFileUpdateEvent : CompositePresentationEvent<string>
    {
    }

    #endregion AFAM EVENTS

    #region UI EVENTS

    public class PriceImportFileEvent : CompositePresentationEvent<string>
    {
    }
    #endregion
}
