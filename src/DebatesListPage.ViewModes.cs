/*
 * Handles taps and layout switching on the search-results page. The tap handlers all take the
 * SearchResult behind what was tapped and push a SpeechViewPage built from its debatetitle and
 * resource_id. Some read it from a tapped StackLayout's BindingContext and one from the ListView
 * item. The three view handlers choose which of AllCardsList, Debatelist and ALLDebateWise is
 * visible and set the UsingCards text to match.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Plugin.Connectivity;
using Plugin.LatestVersion;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;


namespace MiviVio
{
    /// <summary>
    /// 
    /// Class responsible for displaying List of Debates and Prayer
    /// User click on search icon and selects chosen criteria
    /// 
    /// </summary>
    public partial class DebatesListPage : ContentPage
    {
        //Database Studds
        private SearchResultDatabase databaseSearchResult;
        //Function to define what happends when user clicks on list
        void Speech_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The sender must be a StackLayout whose BindingContext is a SearchResult.
                // Otherwise cs or obj is null and the next lines throw. The catch then shows the
                // exception message and does not navigate.
                StackLayout cs = sender as StackLayout;
                SearchResult obj = cs.BindingContext as SearchResult;
                Navigation.PushAsync(new SpeechViewPage(obj.debatetitle, obj.resource_id));
            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }


        }
        void Cards_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Same lookup as Speech_Tapped: the bound SearchResult supplies the title and
                // resource id for the speech page.
                StackLayout cs = sender as StackLayout;
                SearchResult obj = cs.BindingContext as SearchResult;
                Navigation.PushAsync(new SpeechViewPage(obj.debatetitle, obj.resource_id));
            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }


        }
        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Here the SearchResult comes from the ListView's ItemTappedEventArgs, not from a
                // sender's BindingContext. An item of any other type leaves obj null and ends in
                // the alert.
                SearchResult obj = e.Item as SearchResult;

                Navigation.PushAsync(new SpeechViewPage(obj.debatetitle, obj.resource_id));
            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }


        }

        //Function to show Detailed Result
        void DetailedView(object sender, EventArgs e)
        {
            try
            {
                // Each view handler sets all three visibility flags, not only the one it shows.
                // Whichever layout was showing before, exactly one is visible afterwards.
                AllCardsList.IsVisible = true;
                Debatelist.IsVisible = false;
                ALLDebateWise.IsVisible = false;
                UsingCards.Text = "Detailed View";

            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }

        }

        //Function to show Cards 
        void CardsView(object sender, EventArgs e)
        {
            try
            {
                AllCardsList.IsVisible = false;
                Debatelist.IsVisible = true;
                ALLDebateWise.IsVisible = false;
                UsingCards.Text = "List View";
            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }

        }

        void TableView(object sender, EventArgs e)
        {
            try
            {
                AllCardsList.IsVisible = false;
                Debatelist.IsVisible = false;
                ALLDebateWise.IsVisible = true;
                UsingCards.Text = "Table View";
            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }
        }

        void SearchResults_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Same StackLayout BindingContext lookup as Speech_Tapped, declared with var.
                var cs =sender as StackLayout;

                SearchResult obj = cs.BindingContext as SearchResult;

                Navigation.PushAsync(new SpeechViewPage(obj.debatetitle, obj.resource_id));
            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }
        }
    }
}
