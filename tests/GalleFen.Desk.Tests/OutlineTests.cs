using System.Collections.Generic;
using System.Linq;
using GalleFen.PDFDocument;
using GalleFen.PDFDocument.Action;
using Xunit;

namespace GalleFen.Desk.Tests
{
    public class OutlineTests
    {
        private static CPDFDocument SaveAndReopen(CPDFDocument document)
        {
            string path = TestPdf.TempPath(".pdf");
            Assert.True(document.WriteToFilePath(path));
            document.Release();
            return CPDFDocument.InitWithFilePath(path);
        }

        [Fact]
        public void OutlineTreeEditedSurvivesSaveAndReopen()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("one", "two", "three"));
            Assert.Empty(document.GetOutlineList());
            CPDFOutline root = document.GetOutlineRoot();
            CPDFOutline a = null, b = null, c = null, child = null;
            Assert.True(root.InsertChildAtIndex(document, 0, ref a) && a.SetTitle("A"));
            Assert.True(root.InsertChildAtIndex(document, 1, ref b) && b.SetTitle("B"));
            Assert.True(root.InsertChildAtIndex(document, 2, ref c) && c.SetTitle("C"));
            Assert.True(a.InsertChildAtIndex(document, 0, ref child) && child.SetTitle("A.1"));
            Assert.True(c.SetDestination(document, new CPDFDestination { PageIndex = 2, Position_X = 0, Position_Y = 792, Zoom = 1 }));

            Assert.True(root.MoveChildAtIndex(document, c, 0));
            Assert.True(c.MoveChildAtIndex(document, child, 0));
            Assert.True(b.RemoveFromParent(document));
            Assert.Equal(new[] { "C", "A" }, root.ChildList.Select(o => o.Title));
            Assert.Same(c, child.GetParent());
            Assert.Empty(a.ChildList);

            CPDFDocument reopened = SaveAndReopen(document);
            List<CPDFOutline> list = reopened.GetOutlineList();
            Assert.Equal(new[] { "C", "A" }, list.Select(o => o.Title));
            CPDFOutline moved = Assert.Single(list[0].ChildList);
            Assert.Equal("A.1", moved.Title);
            Assert.Equal(1, moved.Level);
            Assert.Same(list[0], moved.GetParent());
            Assert.Empty(list[1].ChildList);
            CPDFDestination dest = list[0].GetDestination(reopened);
            Assert.Equal(2, dest.PageIndex);
            Assert.Equal(792, dest.Position_Y);
            Assert.Null(list[0].GetAction());
            reopened.ReleaseOutlineList();
            reopened.Release();
        }

        [Fact]
        public void MovedOutlineBranchTakesItsNewLevels()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("one"));
            CPDFOutline root = document.GetOutlineRoot();
            CPDFOutline a = null, b = null, child = null;
            Assert.True(root.InsertChildAtIndex(document, 0, ref a) && root.InsertChildAtIndex(document, 1, ref b));
            Assert.True(a.InsertChildAtIndex(document, 0, ref child));
            Assert.True(b.MoveChildAtIndex(document, a, 0));
            Assert.Equal(new[] { 1, 2 }, new[] { a.Level, child.Level });
            document.Release();
        }

        [Fact]
        public void OutlineChildIndexOutOfRangeIsRefused()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("one"));
            document.GetOutlineList();
            CPDFOutline outline = null;
            Assert.False(document.GetOutlineRoot().InsertChildAtIndex(document, 1, ref outline));
            Assert.Null(outline);
        }

        [Fact]
        public void ActionsAndDestinationsOnOutlinesSurviveSaveAndReopen()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("one", "two"));
            document.GetOutlineList();
            CPDFOutline root = document.GetOutlineRoot();
            var items = new CPDFOutline[5];
            for (int i = 0; i < items.Length; i++)
                Assert.True(root.InsertChildAtIndex(document, i, ref items[i]));

            var goTo = new CPDFGoToAction();
            Assert.True(goTo.SetDestination(document, new CPDFDestination { PageIndex = 1, Position_X = 10, Position_Y = 700, Zoom = 2 }));
            var goToR = new CPDFGoToRAction();
            Assert.True(goToR.SetFileSpec("other.pdf"));
            Assert.True(goToR.SetDestination(document, new CPDFDestination { PageIndex = 5 }));
            var uri = new CPDFUriAction();
            Assert.True(uri.SetUri("https://example.com/a?b=c"));
            var named = new CPDFNamedAction();
            Assert.True(named.SetName("NextPage"));
            var script = new CPDFAction(C_ACTION_TYPE.ACTION_TYPE_JAVASCRIPT);
            CPDFAction[] actions = { goTo, goToR, uri, named, script };
            for (int i = 0; i < items.Length; i++)
                Assert.True(items[i].SetAction(actions[i]));
            // the outline's own action set again stays usable
            Assert.True(items[2].SetAction(items[2].GetAction()));
            Assert.Equal("https://example.com/a?b=c", ((CPDFUriAction)items[2].GetAction()).GetUri());

            CPDFDocument reopened = SaveAndReopen(document);
            List<CPDFOutline> list = reopened.GetOutlineList();
            CPDFDestination dest = Assert.IsType<CPDFGoToAction>(list[0].GetAction()).GetDestination(reopened);
            Assert.Equal(new[] { 1f, 10, 700, 2 }, new[] { dest.PageIndex, dest.Position_X, dest.Position_Y, dest.Zoom });
            Assert.Equal(1, list[0].GetDestination(reopened).PageIndex);
            var remote = Assert.IsType<CPDFGoToRAction>(list[1].GetAction());
            Assert.Equal("other.pdf", remote.GetFileSpec());
            Assert.Equal(5, remote.GetDestination(reopened).PageIndex);
            Assert.Equal("https://example.com/a?b=c", Assert.IsType<CPDFUriAction>(list[2].GetAction()).GetUri());
            Assert.Equal("NextPage", Assert.IsType<CPDFNamedAction>(list[3].GetAction()).GetName());
            Assert.Equal(C_ACTION_TYPE.ACTION_TYPE_JAVASCRIPT, list[4].GetAction().ActionType);
            Assert.Null(list[2].GetDestination(reopened));
            reopened.Release();
        }

        [Fact]
        public void BookmarksAddEditRemoveSurviveSaveAndReopen()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("one", "two", "three"));
            Assert.Empty(document.GetBookmarkList());
            Assert.True(document.AddBookmark(new CPDFBookmark { PageIndex = 0, Title = "Start", Date = "D:20240101" }));
            Assert.True(document.AddBookmark(new CPDFBookmark { PageIndex = 2, Title = "End", Date = "D:20240102" }));
            Assert.True(document.AddBookmark(new CPDFBookmark { PageIndex = 1, Title = "Middle", Date = "D:20240103" }));
            Assert.True(document.EditBookmark(2, "Finish"));
            Assert.True(document.RemoveBookmark(1));
            Assert.Equal("Finish", document.BookmarkForPageIndex(2).Title);

            CPDFDocument reopened = SaveAndReopen(document);
            Assert.Equal(new[] { "0 Start D:20240101", "2 Finish D:20240102" },
                reopened.GetBookmarkList().Select(m => m.PageIndex + " " + m.Title + " " + m.Date));
            Assert.Null(reopened.BookmarkForPageIndex(1));
            reopened.Release();
        }

        [Fact]
        public void SecondBookmarkOnAPageAndMissingBookmarksAreRefused()
        {
            Licensed.Grant();
            CPDFDocument document = CPDFDocument.InitWithFilePath(TestPdf.Write("one", "two"));
            Assert.True(document.AddBookmark(new CPDFBookmark { PageIndex = 0, Title = "First", Date = "" }));
            Assert.False(document.AddBookmark(new CPDFBookmark { PageIndex = 0, Title = "Again", Date = "" }));
            Assert.False(document.EditBookmark(1, "None"));
            Assert.False(document.RemoveBookmark(1));
            Assert.Equal("First", Assert.Single(document.GetBookmarkList()).Title);
        }
    }
}
