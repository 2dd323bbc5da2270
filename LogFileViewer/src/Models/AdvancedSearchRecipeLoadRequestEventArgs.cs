/*
 * Event arguments carrying a sequence of recipe identifiers; the constructor stores the given
 * reference unchanged.
 */
using System;
using System.Collections.Generic;

namespace LogFileViewer.Models
{
    public class AdvancedSearchRecipeLoadRequestEventArgs : EventArgs
    {
        public IEnumerable<int> Recipes{get;private set;}
        
        public AdvancedSearchRecipeLoadRequestEventArgs(IEnumerable<int> recipes)
        {
            Recipes = recipes;
        }
    }
}
