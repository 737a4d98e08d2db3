using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataEntryApp.Helpers;
using DataEntryApp.Properties;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DataEntryApp.DataAccessLayer.HttpRequests
{
    /// <summary>
    /// Fetches a player's transcript from the API.
    /// </summary>
    public class TranscriptHttpClient
    {
        /// <summary>
        /// The transcript of the player with this grid id, or null when the API gives none.
        /// </summary>
        public async Task<TranscriptHttpReturn> GetTranscriptDataAsync(int gridId)
        {
            try
            {
                // The grid id is appended as-is to the endpoint and path. The request is sent
                // without a token.
                var json = await RestClient.HttpGetRequestWithoutToken(Application.Current.Properties["EndPoint"] + Resources.ActivationLoginUri + gridId);
                // A null response gives null without deserializing.
                return json == null ? null : JsonConvert.DeserializeObject<TranscriptHttpReturn>(json);
            }
            catch (Exception)
            {
                // Network and JSON failures also give null, so callers see one outcome for "no
                // transcript".
                return null;
            }
        }
    }

    /// <summary>
    /// Json.NET fills these by property name, so the names must match the response's keys.
    /// </summary>
    public class TranscriptHttpReturn
    {
        public TranscriptList Transcript { get; set; }
    }

    public class TranscriptList
    {
        public List<Transcript> Transcripts { get; set; }
    }

    public class Transcript
    {
        public string Term { get; set; }
        public Course Course { get; set; }
    }

    public class Course
    {
        public string CourseNo { get; set; }
    }
}
