/*
 * Plays and stops video as carousel items come and go, in a carousel that does not wrap past its
 * ends. When an item starts to appear, the current view's video is played; once it has appeared,
 * the videos in the back views are stopped. Callers can also start or stop the current video
 * directly.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    public class VideoCarousel : PanCardView.CarouselView
    {
        public VideoCarousel()
        {
            IsCyclical = false;
            // Views are not recycled, so each item keeps its own view across page changes.
            IsViewReusingEnabled = false;
            IsUserInteractionEnabled = false;
            ItemAppearing += Carousel_ItemAppearing;
            ItemAppeared += VideoCarousel_ItemAppeared;
        }

        private void VideoCarousel_ItemAppeared(PanCardView.CardsView carousel, PanCardView.EventArgs.ItemAppearedEventArgs args)
        {
            StopHiddenVideos();
        }

        private void Carousel_ItemAppearing(PanCardView.CardsView carousel, PanCardView.EventArgs.ItemAppearingEventArgs args)
        {
            StartCurrentVideo();
        }

        private void StopHiddenVideos()
        {
            foreach (var view in this.CurrentBackViews)
            {
                VideoCarouselItemView v = view as VideoCarouselItemView;
                
                // A back view that is already disposed is skipped, so the remaining back views
                // still get stopped.
                try
                {
                    v?.StopVideo();

                }
                catch(ObjectDisposedException ex)
                { }
                
                
            }
        }

        public void StopCurrentVideo()
        {
            VideoCarouselItemView v = this.CurrentView as VideoCarouselItemView;
            if (v != null)
            {
                v.StopVideo();
            }
        }

        public void StartCurrentVideo()
        {
            VideoCarouselItemView v = this.CurrentView as VideoCarouselItemView;
            v?.PlayVideo();
        }

    }
}
