/*
 * Draws a PDF link annotation as a translucent filled rectangle, or as an outlined edit rectangle
 * when it is active, and converts its link action into the event and attribute forms the viewer
 * uses. GetAnnotEventArgs and GetAnnotAttrib read the action the same way. A go-to action yields a
 * destination page index, and a URI action yields its address. A link with no action falls back to
 * the annotation's own destination. Looking up a destination needs a document, which comes from
 * the visual parent when it is a PagesViewer and otherwise from CurrentPageView.
 * UpdateAnnotInternal writes edits back only when the args ask to be saved.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GalleFen.PDFAnnotation;
using GalleFen.PDFDocument;
using GalleFen.PDFDocument.Action;
using MiveVo.AnnotEvent;
using MiveVo.PdfViewer;

namespace MiveVo
{
  internal class LinkAnnotView : AnnotVisualRect
  {
    /// <summary>
    /// Alpha 70 out of 255 keeps the fill translucent, so the page content under the link stays
    /// readable.
    /// </summary>
    private Color linkColor = Color.FromArgb(70, 70, 130, 180);
    /// <summary>
    /// Used to reach the document only when VisualParent is not a PagesViewer.
    /// </summary>
    public PagesViewer CurrentPageView;
    public LinkAnnotView(CPDFAnnotation annot, int annotIndex) : base(annot, annotIndex)
    {
    }

    protected override void DrawActive()
    {
      RectangleGeometry rectangle = new RectangleGeometry();
      // CalcVisualBound refreshes mLeft, mUp, mRight and mDown before the edit rect is built from
      // them; for example left 10, up 20, right 110, down 70 gives a 100x50 rect at (10,20).
      CalcVisualBound();
      AnnotEditRect = new Rect(mLeft, mUp, mRight - mLeft, mDown - mUp);
      rectangle.Rect = Helpers.GetDpiUnrelatedRect(AnnotEditRect);
      // A null brush with ActivePen draws only the outline, leaving the area inside unfilled.
      DrawContext?.DrawGeometry(null, ActivePen, rectangle);
    }

    protected override void DrawRaw()
    {
      SolidColorBrush brush = new SolidColorBrush(linkColor);
      DrawContext?.DrawRectangle(brush, null, Helpers.GetDpiUnrelatedRect(PaintRect));
    }

    public override AnnotHandlerEventArgs GetAnnotEventArgs()
    {
      LinkAnnotArgs args = new LinkAnnotArgs();
      args.AnnotVisual = this;
      CPDFLinkAnnotation link = AnnotCore as CPDFLinkAnnotation;
      // A null action sends control to the else branch, which reads a destination stored on the
      // annotation itself.
      CPDFAction pDFAction = link.GetLinkAction();
      args.AnnotIndex = AnnotIndex;
      args.PageIndex = PageIndex;
      args.ClientRect = ClientRect;
      if (pDFAction != null)
      {
        switch (pDFAction.ActionType)
        {
          // Go to
          case C_ACTION_TYPE.ACTION_TYPE_GOTO:
            CPDFGoToAction gotoAction = (pDFAction as CPDFGoToAction);
            PagesViewer page = VisualParent as PagesViewer;
            if (page == null && CurrentPageView != null)
            {
              page = CurrentPageView;
            }
            // Without a document the destination cannot be resolved, so LinkType keeps whatever
            // value LinkAnnotArgs starts with.
            if (page == null || page.Document == null) break;
            CPDFDestination pDFDestination = gotoAction.GetDestination(page.Document);
            if (pDFDestination != null)
            {
              args.LinkType = LINK_TYPE.GOTO;
              args.DestIndex = pDFDestination.PageIndex;
            }
            else
            {
              args.LinkType = LINK_TYPE.UNKNOWN;
            }
            break;
          // Uri
          case C_ACTION_TYPE.ACTION_TYPE_URI:
            CPDFUriAction pDFUriAction = (pDFAction as CPDFUriAction);
            args.URI = pDFUriAction.GetUri();
            args.LinkType = LINK_TYPE.URI;
            break;
          default:
            args.LinkType = LINK_TYPE.UNKNOWN;
            break;
        }
      }
      else
      {
        // Same viewer lookup as the go-to case, used here for a link that carries a destination
        // instead of an action.
        PagesViewer page = VisualParent as PagesViewer;
        if (page == null && CurrentPageView != null)
        {
          page = CurrentPageView;
        }
        if (page != null && page.Document != null)
        {
          CPDFDestination pDFDestination = link.GetDestination(page.Document);
          if (pDFDestination != null)
          {
            args.LinkType = LINK_TYPE.GOTO;
            args.DestIndex = pDFDestination.PageIndex;
          }
          else
          {
            args.LinkType = LINK_TYPE.UNKNOWN;
          }
        }
      }
      // These metadata fields are filled for every link kind, including unknown ones.
      args.CreateTime = link.GetCreationDate();
      args.UpdateTime = link.GetModifyDate();
      args.Author = link.GetAuthor();
      args.Content = link.GetContent();
      args.Locked = link.GetIsLocked();

      return args;
    }

    internal override void UpdateAnnotInternal(AnnotHandlerEventArgs args)
    {
      CPDFLinkAnnotation annot = AnnotCore as CPDFLinkAnnotation;
      LinkAnnotArgs link = args as LinkAnnotArgs;
      // Nothing is written to the annotation unless the args are flagged for saving.
      if (link.IsNeedSave)
      {
        switch (link.LinkType)
        {
          case LINK_TYPE.GOTO:
            CPDFGoToAction gotoAction = new CPDFGoToAction();
            CPDFDestination pDFDestination = new CPDFDestination();
            pDFDestination.PageIndex = link.DestIndex;
            // The new destination has X 0 and Y equal to the annotation's page height, for example
            // 792 on a 792-point-high page.
            pDFDestination.Position_X = 0;
            pDFDestination.Position_Y = (float)(annot.Page.PageSize.Height);
            PagesViewer page = VisualParent as PagesViewer;
            if (page == null && CurrentPageView != null)
            {
              page = CurrentPageView;
            }
            if (page != null && page.Document != null)
            {
              gotoAction.SetDestination(page.Document, pDFDestination);
            }
            // The go-to action is attached and the modify date stamped only when some viewer was
            // found.
            if(page != null)
            {
              annot.SetLinkAction(gotoAction);
              AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
            }
            break;

          case LINK_TYPE.URI:
            CPDFUriAction uriAction = new CPDFUriAction();
            uriAction.SetUri(link.URI);
            annot.SetLinkAction(uriAction);
            AnnotCore.SetModifyDate(Helpers.GetCurrentPdfTime());
            break;
        }
        // The lock state goes to both the view's AnnotLocked and the underlying annotation, so the
        // two stay in step.
        if (args.ChangedAttribList.Contains(AnnotAttrib.Locked))
        {
          AnnotLocked = link.Locked;
          annot.SetIsLocked(link.Locked);
        }
        if (link.ChangedAttribList.Contains(AnnotAttrib.Author))
        {
          AnnotCore.SetAuthor(link.Author);
        }
      }
    }

    /// <summary>
    /// Builds the attribute map in the same order as GetAnnotEventArgs. Every branch sets LinkType,
    /// LinkDestIndx and LinkUri, with -1 and an empty string meaning no page and no address.
    /// </summary>
    internal override Dictionary<AnnotAttrib, object> GetAnnotAttrib()
    {
      Dictionary<AnnotAttrib, object> attib = new Dictionary<AnnotAttrib, object>();
      CPDFLinkAnnotation link = AnnotCore as CPDFLinkAnnotation;
      CPDFAction pDFAction = link.GetLinkAction();

      if (pDFAction != null)
      {
        switch (pDFAction.ActionType)
        {
          // Go to
          case C_ACTION_TYPE.ACTION_TYPE_GOTO:
            CPDFGoToAction gotoAction = (pDFAction as CPDFGoToAction);
            PagesViewer page = VisualParent as PagesViewer;
            if (page == null && CurrentPageView != null)
            {
              page = CurrentPageView;
            }
            // With no document the go-to link is reported as UNKNOWN rather than GOTO.
            if (page == null || page.Document == null)
            {
              attib[AnnotAttrib.LinkType] = LINK_TYPE.UNKNOWN;
              attib[AnnotAttrib.LinkDestIndx] = -1;
              attib[AnnotAttrib.LinkUri] = "";
              break;
            }
            CPDFDestination pDFDestination = gotoAction.GetDestination(page.Document);
            attib[AnnotAttrib.LinkType] = LINK_TYPE.GOTO;
            attib[AnnotAttrib.LinkUri] = "";
            attib[AnnotAttrib.LinkDestIndx] = -1;
            // When the destination is missing, the entry stays GOTO with index -1.
            if (pDFDestination == null) break;
            attib[AnnotAttrib.LinkDestIndx] = pDFDestination.PageIndex;
            break;
          // Uri
          case C_ACTION_TYPE.ACTION_TYPE_URI:
            attib[AnnotAttrib.LinkType] = LINK_TYPE.URI;
            CPDFUriAction pDFUriAction = (pDFAction as CPDFUriAction);
            attib[AnnotAttrib.LinkUri] = pDFUriAction.GetUri();
            attib[AnnotAttrib.LinkDestIndx] = -1;
            break;
          default:
            attib[AnnotAttrib.LinkType] = LINK_TYPE.UNKNOWN;
            attib[AnnotAttrib.LinkDestIndx] = -1;
            attib[AnnotAttrib.LinkUri] = "";
            break;
        }
      }
      else
      {
        // These defaults are written first, so they remain when no viewer or document is
        // available.
        attib[AnnotAttrib.LinkType] = LINK_TYPE.UNKNOWN;
        attib[AnnotAttrib.LinkDestIndx] = -1;
        attib[AnnotAttrib.LinkUri] = "";
        PagesViewer page = VisualParent as PagesViewer;
        if (page == null && CurrentPageView != null)
        {
          page = CurrentPageView;
        }
        if (page != null && page.Document != null)
        {
          CPDFDestination pDFDestination = link.GetDestination(page.Document);
          // Reported as GOTO even when no destination resolves; LinkDestIndx then stays -1.
          attib[AnnotAttrib.LinkType] = LINK_TYPE.GOTO;
          attib[AnnotAttrib.LinkUri] = "";
          attib[AnnotAttrib.LinkDestIndx] = -1;
          if (pDFDestination != null)
          {
            attib[AnnotAttrib.LinkDestIndx] = pDFDestination.PageIndex;
          }
        }
      }

      // Lock and author are added for every link, whatever its type.
      attib[AnnotAttrib.Locked] = link.GetIsLocked();
      attib[AnnotAttrib.Author] = AnnotCore.GetAuthor();
      return attib;
    }
  }
}
