/*
 * Defines the note and area data behind a body map, and two images that open a search page when
 * tapped. NoteItem holds one note with its area id and note id, plus a last comment and an Entry
 * slot. bodymapobject is an Image that stores an index, an enabled flag, an area name and id, and
 * a list of NoteItem values. TapImageEmp and TapImageCl push a pickersearch page built from
 * calllog.m_cbEmployees or calllog.m_cbClients.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    public class NoteItem
    {
        private int areaId;
        private string note;
        private int noteId;
        /// <summary>
        /// Stays null until setLastComment is called, because the constructor does not set it.
        /// </summary>
        private string lastComment;
        /// <summary>
        /// The constructor does not set this, so it is null until a caller assigns it.
        /// </summary>
        public Entry edt;
        public NoteItem(int areaId, string note, int noteId)
        {
            this.areaId = areaId;
            this.note = note;
            this.noteId = noteId;
        }
        public int getAreaId()
        {
            return areaId;
        }

        public void setAreaId(int areaId)
        {
            this.areaId = areaId;
        }

        public string getNote()
        {
            return note;
        }

        public void setNote(string note)
        {
            this.note = note;
        }

        public int getNoteId()
        {
            return noteId;
        }

        public void setNoteId(int noteId)
        {
            this.noteId = noteId;
        }


        public string getLastComment()
        {
            return lastComment;
        }

        public void setLastComment(string lastComment)
        {
            this.lastComment = lastComment;
        }

    }
    public class bodymapobject : Image
	{
        private int index;
        private bool enable;
        private string areaName;
        /// <summary>
        /// Starts at -1 and keeps that value until setAreaId is called.
        /// </summary>
        private int areaId = -1;        
        private List<NoteItem> noteItems = new List<NoteItem>();

        public bodymapobject(int index)
        {
            this.index = index;
        }
        public int getIndex()
        {
            return index;
        }

        public void setIndex(int index)
        {
            this.index = index;
        }
        /// <summary>
        /// Checks for null because setNoteItems can replace the list with null.
        /// </summary>
        public bool hasNote()
        {
            return (noteItems != null && noteItems.Count > 0);
        }

        public bool isEnable()
        {
            return enable;
        }

        public void setEnable(bool enable)
        {
            this.enable = enable;
        }

        public int getAreaId()
        {
            return areaId;
        }

        public void setAreaId(int areaId)
        {
            this.areaId = areaId;
        }

        public string getAreaName()
        {
            return areaName;
        }

        public void setAreaName(string areaName)
        {
            this.areaName = areaName;
        }

        /// <summary>
        /// Returns the stored list itself, so a caller's changes to it also change this object.
        /// </summary>
        public List<NoteItem> getNoteItems()
        {
            return noteItems;
        }

        public void setNoteItems(List<NoteItem> noteItems)
        {
            this.noteItems = noteItems;
        }
        /// <summary>
        /// Creates a new list first if setNoteItems left it null, so adding never fails on a null
        /// list.
        /// </summary>
        public void addNoteItem(NoteItem noteItem)
        {
            if (noteItems == null)
            {
                noteItems = new List<NoteItem>();
            }
            noteItems.Add(noteItem);
        }

    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class TapImageEmp : Image
    {
        public TapImageEmp()
        {

            TapGestureRecognizer tgr = new TapGestureRecognizer();
            // calllog.m_cbEmployees is read inside the handler, so each tap uses its value at that
            // moment. PushAsync is not awaited here.
            tgr.Tapped += (s, e) =>
            {
                Navigation.PushAsync(new pickersearch(calllog.m_cbEmployees));
            };
            GestureRecognizers.Add(tgr);
        }
    }


    public class TapImageCl : Image
    {
        public TapImageCl()
        {
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            // Reads calllog.m_cbClients at tap time, the same way TapImageEmp reads the employee
            // list.
            tgr.Tapped += (s, e) =>
            {
                Navigation.PushAsync(new pickersearch(calllog.m_cbClients));
            };
            GestureRecognizers.Add(tgr);
        }

    }

}
