/*
 * Models one objective question and its option items. Each item carries an IsDark flag and a
 * rectangle, and ClearDark resets every flag.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;

namespace TorteVo.Core.ViewModel
{
    public class ObjectQuestionViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        int questionNum;
        public int QuestionNum
        {
            get { return questionNum; }
            set { questionNum = value; RaisePropertyChanged("QuestionNum"); }
        }

        int smallQuestionNum = 1;
        public int SmallQuestionNum
        {
            get { return smallQuestionNum; }
            set { smallQuestionNum = value; RaisePropertyChanged("SmallQuestionNum"); }
        }

        bool isHasSmallQuestion;
        public bool IsHasSmallQuestion
        {
            get { return isHasSmallQuestion; }
            set { isHasSmallQuestion = value; RaisePropertyChanged("IsHasSmallQuestion"); }
        }

        List<ObjectQuestionItemViewModel> itemList = new List<ObjectQuestionItemViewModel>();

        public List<ObjectQuestionItemViewModel> ItemList
        {
            get { return itemList; }
            // Only replacing the list raises a change; adding to or removing from the existing
            // List raises none.
            set { itemList = value; RaisePropertyChanged("ItemList"); }
        }

        /// <summary>
        /// Each item raises its own IsDark change, so bound item views update even though the list
        /// itself is unchanged.
        /// </summary>
        public void ClearDark()
        {
            foreach (var item in ItemList)
            {
                item.IsDark = false;
            }
        }
        
    }

    public class ObjectQuestionItemViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        bool isDark;
        public bool IsDark
        {
            get { return isDark; }
            set { isDark = value;RaisePropertyChanged("IsDark"); }
        }
        

        /// <summary>
        /// A public field rather than a property, so assigning it raises no change notification.
        /// </summary>
        public Rectangle Rec = new Rectangle();  //获取到的Rec相对于Anchor点的大小
    }
}
