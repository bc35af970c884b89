/*
 * Holds Rx subjects that let separate parts of the app publish and observe UI events without
 * referencing each other. Each field works two ways: callers push values into it as an observer
 * and subscribe to it as an observable. All subjects are created once in the constructor and the
 * fields are readonly, so subscribers can hold them for the aggregator's lifetime.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Monosyne;

namespace SYDENOR.Common
{
    public class AppEventAggregator
    {
        public readonly ISubject<string> UISound;

        public readonly ISubject<bool> RoomPanelShow;
        public readonly ISubject<Unit> RoomPanelHide;
        public readonly ISubject<bool> RoomPanelSetVisibilityState;

        public readonly ISubject<Tuple<bool, bool>> EnableRightSidePanel;
        public readonly ISubject<Unit> DisableRightSidePanel;

        public readonly ISubject<Unit> UpdateGiftsInfo;

        public readonly ISubject<float> SetLobbySoundVolume;


        public readonly ISubject<bool> ShowingPP;
        public readonly ISubject<bool> ShowingPO;
        public readonly ISubject<bool> ShowingTRS;
        public readonly ISubject<bool> ShowingPB;
        public readonly IObservable<bool> ShowingPopups;

        public AppEventAggregator()
        {
            UISound = new Subject<string>();

            RoomPanelShow = new Subject<bool>();
            RoomPanelHide = new Subject<Unit>();
            RoomPanelSetVisibilityState = new Subject<bool>();

            EnableRightSidePanel = new Subject<Tuple<bool, bool>>();
            DisableRightSidePanel = new Subject<Unit>();

            UpdateGiftsInfo = new Subject<Unit>();

            SetLobbySoundVolume = new Subject<float>();

            ShowingPP = new Subject<bool>();
            ShowingPO = new Subject<bool>();
            ShowingTRS = new Subject<bool>();
            ShowingPB = new Subject<bool>();
            // ShowingPopups forwards every value pushed to any of the four Showing subjects in
            // arrival order, without saying which one sent it. Plain subjects keep no last value,
            // so a subscriber sees only values pushed after it subscribes.
            ShowingPopups = Observable.Merge(ShowingPP, ShowingPO, ShowingTRS, ShowingPB);
        }
    }
}
