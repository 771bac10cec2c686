/*
 * Describes one help page: its address and its content object, which is either given directly or
 * built on demand by a factory. Title, Description and Hints are read through the Page object and
 * fall back when it is absent.
 */
using PECore;
using System;
using System.Collections.Generic;

namespace PEHelp
{
    public class PageDeclarationViewModel : ViewModelBase
    {
        private string _pageAddress;
        public string PageAddress
        {
            get { return _pageAddress; }
            set { SetProperty(ref _pageAddress, value); }
        }

        private ISearchable _page;
        /// <summary>
        /// On first read, the factory is called and its result is cached. If the factory returns
        /// null, it is called again on the next read.
        /// </summary>
        public ISearchable Page
        {
            get
            {
                if (_page == null)
                {
                    if (_pageFactory != null)
                    {
                        _page = _pageFactory();
                    }
                }
                return _page;
            }
            set { SetProperty(ref _page, value); }
        }

        private readonly Func<ISearchable> _pageFactory;

        public string Title
        {
            get
            {
                if (Page == null)
                {
                    // Without a page, Title and Description give an empty string while Hints gives
                    // null.
                    return string.Empty;
                }
                return Page.Title;
            }
        }

        public string Description
        {
            get
            {
                if (Page == null)
                {
                    return string.Empty;
                }
                return Page.ShortDescription;
            }
        }

        public List<string> Hints
        {
            get
            {
                if (Page == null)
                {
                    return null;
                }
                return Page.Hints;
            }
        }

        public PageDeclarationViewModel(string pageAddress, ISearchable page)
        {
            _pageAddress = pageAddress;
            _page = page;
        }

        /// <summary>
        /// This constructor puts off building the page until Page is first read, for example when a
        /// tooltip or search needs its title.
        /// </summary>
        public PageDeclarationViewModel(string pageAddress, Func<ISearchable> pageFactory)
        {
            _pageAddress = pageAddress;
            _pageFactory = pageFactory;
        }
    }
}
