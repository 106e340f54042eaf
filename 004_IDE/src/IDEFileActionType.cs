/*
 * Names the IDE actions that touch files or projects. The trailing comments give each member's
 * implicit ordinal, 0 through 23, across 24 members. Inserting a member anywhere but the end
 * shifts the numeric value of every later member and leaves those comments wrong.
 */
namespace IDE.Src
{
    using System.Windows.Forms;

    /// <summary>
    /// Predefined kinds of IDE actions that relate with file system.
    /// </summary>
    public enum IDEFileActionType
    {
        OPEN,               //0
        CLOSE_FILE,         //1
        CLOSE_ALL_FILES,    //2
        CLOSE_PROJECT,      //3
        CLOSE_ALL_PROJECTS, //4
        SAVE,               //5
        SAVE_ALL_FILES,     //6
        SAVE_AS,            //7
        REMOVE_FILE,        //8
        REMOVE_ALL,         //9
        REMOVE_PROJECT,     //10
        REMOVE_FOLDER,      //11
        CLEAR_ALL_FILES,    //12
        COMPILE,            //13
        
        NEW_PROJECT,        //14
        ADD_PROJECT,        //15
        
        ADD_FILE,           //16
        APP_SETTINGS,       //17
        CHANGE_CHIP,        //18
        PRJ_PROPERTIES,     //19
        CONFIG_WORD,        //20
        OPEM_STD_HEADER_FILE,//21
        ACTIVE_PROJECT_CHANGED, //22
        PROJECT_CHANGED,    //23
    }       
}
