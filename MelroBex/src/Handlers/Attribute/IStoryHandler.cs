/*
 * Contract to list stories as strings, fill an info by reference, and apply one.
 */
using System;
using System.Collections.Generic;

namespace MelroBex.Handlers.Attribute
{
    public interface IStoryHandler
    {
        IEnumerable<string> ListStories();

        void GetStoryInfo(ref StoryInfo info);

        void SetStoryInfo(StoryInfo info);
    }
}
