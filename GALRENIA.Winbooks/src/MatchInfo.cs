/*
 * Holds a document's date, due date and number; the constructor fills all three, and the public
 * setters still allow later changes.
 */
using System;

namespace GALRENIA.Winbooks
{
	public class MatchInfo
	{
	    public DateTime DocDate { get; set; }
	    public DateTime DueDate { get; set; }
        public string DocNum { get; set; }
        public MatchInfo(DateTime docDate, DateTime dueDate, string docNum)
        {
            this.DocDate = docDate;
            this.DueDate = dueDate;
            this.DocNum = docNum;
        }
	}
}
