/*
 * Lets a player pick a topknot in two steps: a category from the base selector's scrolling list,
 * then a grade cycled within that category. init builds _usableTopKnotCategories, one entry per
 * topknot that is the default accessory or usable at grade 1. Every button's itemID is an index
 * into that array. Moving or selecting loads the slot's grade table into _topknotIds and pushes
 * the resulting TopKnotID to the ITopknotDataController for _playerIndex. Grades are 1-based while
 * _currentGradeIndex is 0-based.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TopKnotlistController : AbstractParamSelector
{
    /// <summary>
    /// Setting grade 3 stores index 2, and index 0 reads back as grade 1.
    /// </summary>
    public int currentGrade
    {
        get { return indexToGrade(_currentGradeIndex); }
        set { _currentGradeIndex = gradeToIndex( value ); }
    }

    private ITopknotDataController _topknotDataController = null;
    /// <summary>
    /// Grade table of the category last loaded by initCategoryTopKnot; null before any load or
    /// after category -1.
    /// </summary>
    private CharacterDataManager.CategoryTopknotList.TopknotList _topknotIds = null;
    /// <summary>
    /// Starts at -1 so the first initCategoryTopKnot with a real ID always loads the table.
    /// </summary>
    private int _oldCategoryID = -1;
    private TopKnotCategoryInfo[] _usableTopKnotCategories = null;
    private int _playerIndex = -1;
    /// <summary>
    /// updateTopKnotCategory and category changes reset this to 0, which is grade 1.
    /// </summary>
    private int _currentGradeIndex = 0;

    /// <summary>
    /// A null controller logs a warning and returns before base.init, leaving the category array
    /// null and the list uninitialized.
    /// </summary>
    public void init(ITopknotDataController topDataController,int playerIndex,int initId){
        _topknotDataController = topDataController;
        _playerIndex = playerIndex;

        if (_topknotDataController == null)
        {
            // 例外処理
            Debug.LogWarning("TopknotDataController is null");

            return;
        }

        CharacterDataManager characterDataManager = SingletonBase<CharacterDataManager>.getInstance();
        int totalTopknotCount = characterDataManager.getTotalTopknotCount();

        // 使用できる帽子の数をカウント
        int usableTopknotCount = 0;
        // The first pass only counts matches, so the array can be allocated before the second pass
        // fills it using the same filter.
        for (int i = 0; i < totalTopknotCount; ++i)
        {
            TopKnotInfoDataTable.TopKnotInfoData topknotListData = _topknotDataController.getTopKnotDataByTotalIndex(i);
            if (topknotListData == null)
            {
                continue;
            }

            bool isDefaultTopknot = topknotListData.contentType == CharacterDataManager.DEFAULT_ACCESSORY_ID.contentType && topknotListData.topKnotId == CharacterDataManager.DEFAULT_ACCESSORY_ID.topKnotId;

            if(!isDefaultTopknot && !isUsableLowestGradeTopknot(topknotListData))
            {
                continue;
            }
            usableTopknotCount++;
        }

        _usableTopKnotCategories = new TopKnotCategoryInfo[usableTopknotCount];
        usableTopknotCount = 0;
        for (int i = 0; i < totalTopknotCount;++i)
        {
            TopKnotInfoDataTable.TopKnotInfoData topknotListData = _topknotDataController.getTopKnotDataByTotalIndex(i);
            if(topknotListData == null)
            {
                continue;
            }
 
            bool isDefaultTopknot = topknotListData.contentType == CharacterDataManager.DEFAULT_ACCESSORY_ID.contentType && topknotListData.topKnotId == CharacterDataManager.DEFAULT_ACCESSORY_ID.topKnotId;

            if(!isDefaultTopknot && !isUsableLowestGradeTopknot(topknotListData))
            {
                continue;
            }

            // The category table is fetched by the same total index i. When it is missing, the
            // slot is skipped and the unfilled tail keeps default entries whose
            // topKnotCategoryInfo is null; later lookups treat those as empty.
            TopKnotCategoryInfoDataTable topknotCategoryInfoTable = characterDataManager.getTopKnotCategoryInfos(i); 
            if(topknotCategoryInfoTable == null)
            {
                continue;
            }


            // 使用できるため情報を上詰めする。
            _usableTopKnotCategories[usableTopknotCount++] = new TopKnotCategoryInfo(){
                contentType          = topknotListData.contentType,
                topKnotCategoryInfo  = topknotCategoryInfoTable.findByCategoryId(topknotListData.categoryId),
            };
        }

        // Runs last, once the array exists, because getDataLength and attachItemInformation both
        // read it.
        base.init(initId);
    }

    /// <summary>
    /// Selects the slot whose category matches the given piece, restores that piece's grade and
    /// sends the resulting ID to the controller.
    /// </summary>
    public void setSelectType(CharacterDataManager.TopKnotID topknotID){

        TopKnotInfoDataTable.TopKnotInfoData topknotInfo = SingletonBase<CharacterDataManager>.getInstance().getTopKnotInfo(topknotID);
        if(topknotInfo == null){
            return;
        }

        bool isExistsEstimatedColor = false;
        int targetIndex = 0;


        // The first match wins, and targetIndex stays 0 when nothing matches, which the fallback
        // below relies on.
        for( int i = 0,length = _usableTopKnotCategories.Length; i < length; i++){

            TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topKnotCategoryInfo = _usableTopKnotCategories[i].topKnotCategoryInfo;
            if (topKnotCategoryInfo == null)
            {
                continue;
            }
            
            if(topKnotCategoryInfo.categoryId == topknotInfo.categoryId){
                targetIndex = i;
                isExistsEstimatedColor = true;
                break;
            }
        }

        // カテゴリIDが存在しない場合は先頭扱い。
        if (!isExistsEstimatedColor)
        {
            // Falls back to the piece shown in list slot 0.
            if (_usableTopKnotCategories.Length == 0 || _usableTopKnotCategories[targetIndex].topKnotCategoryInfo == null)
            {
                return;
            }
            topknotInfo = SingletonBase<CharacterDataManager>.getInstance().getTopKnotInfo(new CharacterDataManager.TopKnotID(){
                contentType = _usableTopKnotCategories[targetIndex].contentType,
                topKnotId   = (ushort)_usableTopKnotCategories[targetIndex].topKnotCategoryInfo.topKnotId,
            });
            if (topknotInfo == null)
            {
                return;
            }
        }

        // initCategoryTopKnot resets _currentGradeIndex when the category changes, so the grade
        // index is set after it. Example: gradeId 2 gives index 1, and getTopknotId then receives
        // grade 2.
        base.setSelectType(targetIndex);
        initCategoryTopKnot(topknotInfo.categoryId);

        _currentGradeIndex = gradeToIndex(topknotInfo.gradeId);

        // With no grade table loaded, the default accessory is sent instead.
        CharacterDataManager.TopKnotID resultTopknotId = CharacterDataManager.DEFAULT_ACCESSORY_ID;
        if(_topknotIds != null){
            resultTopknotId = _topknotIds.getTopknotId(indexToGrade(_currentGradeIndex));
        }

        if (_topknotDataController != null)
        {
            _topknotDataController.changeTopKnotResource(_playerIndex, resultTopknotId);
        }
    }

    /// <summary>
    /// 現在の選択カテゴリ名の設定
    /// </summary>
    public void setCurrentCategoryText()
    {
        // The button's itemID is the array index written by attachItemInformation, so the category
        // name is found through it; an invalid index leaves the text unchanged.
        SelectionButton currentButton = getButtonComponent(currentButtonIndex);
        if (null == currentButton || null == currentButton.buttonInfo || null == currentButton.locale)
        {
            return;
        }

        // ガード
        ListItemBase itemInfo = currentButton.buttonInfo;
        if (_usableTopKnotCategories == null
            || null == itemInfo
            || !ArrayExtension.isValidIndex(_usableTopKnotCategories, itemInfo.itemID))
        {
            return;
        }
        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topCategoryInfo = _usableTopKnotCategories[itemInfo.itemID].topKnotCategoryInfo;

        if (topCategoryInfo == null)
        {
            return;
        }

        currentButton.locale.setLocaleString(topCategoryInfo.categoryName, null);
    }

    /// <summary>
    /// updateTopKnot uses this so the button shows the piece name instead of the category name.
    /// </summary>
    public void setCurrentText(string topknotNameKey)
    {
        SelectionButton currentButton = getButtonComponent(currentButtonIndex);
        if (null != currentButton && null != currentButton.locale)
        {
            currentButton.locale.setLocaleString(topknotNameKey, null);
        }
    }

    /// <summary>
    /// Returns the default accessory when no grade table is loaded or the category ID is -1.
    /// </summary>
    public CharacterDataManager.TopKnotID getSelectedTopknotId()
    {
        if (_topknotIds == null || getCategoryId() == -1)
        {
            return CharacterDataManager.DEFAULT_ACCESSORY_ID;
        }

        return _topknotIds.getTopknotId(indexToGrade(_currentGradeIndex));
    }

    /// <summary>
    /// Goes through the current ID, so the result is the piece at the current grade, not the
    /// category's representative piece.
    /// </summary>
    public TopKnotInfoDataTable.TopKnotInfoData getSelectedTopKnotInfo(){

        if(_topknotDataController == null){
            return null;
        }

        // カテゴリではなく現在の帽子情報を取得する
        CharacterDataManager.TopKnotID topknotId = getSelectedTopknotId();

        return _topknotDataController.getTopKnotData(topknotId);
    }

    /// <summary>
    /// Takes a 1-based grade directly; returns false when no table is loaded or the table has no ID
    /// for that grade.
    /// </summary>
    public bool isUsableGrade(int grade){

        if(_topknotIds == null){
            return false;
        }

        CharacterDataManager.TopKnotID differentId = _topknotIds.getTopknotId(grade);
        if(differentId == CharacterDataManager.TopKnotID.INVALID_ID){
            return false;
        }

        CharacterDataManager characterData = SingletonBase<CharacterDataManager>.getInstance();
        TopKnotInfoDataTable.TopKnotInfoData differentInfo = characterData.getTopKnotInfo(differentId);

        return characterData.isUsableTopKnot(differentInfo);
    }

    /// <summary>
    /// Moves the category list, then restarts at index 0 so grade stepping counts from grade 1.
    /// </summary>
    public void updateTopKnotCategory(MoveDirection direction)
    {
        updateContents(direction);

        // 必ず通常から描き始める！
        _currentGradeIndex = 0;
    }

    /// <summary>
    /// 帽子情報を使用可能なもののみスクロールさせる
    /// 帽子はギャップを持つ場合ある
    /// </summary>
    /// <param name="direction">移動方向</param>
    public void updateTopKnot(MoveDirection direction)
    {
        // Right steps +1 and Left steps -1; any other direction returns before anything changes.
        int update = 0;

        switch(direction){
        case MoveDirection.Right: // 次のグレードを確認
                update = 1;
            break;
        case MoveDirection.Left: // 前のグレードを確認
                update = -1;
            break;
        default:
            return;
        }

        if (_topknotIds == null || _topknotIds.gradeTopknotTable == null)
        {
            return;
        }

        int length = _topknotIds.gradeTopknotTable.Count;
        if (length <= 0)
        {
            return;
        }

        CharacterDataManager characterDataManager = SingletonBase<CharacterDataManager>.getInstance();

        // カテゴリ情報取得
        int categoryListIndex = getDataIndex();
        // The current slot must map to a category that CharacterDataManager has a grade list for,
        // or the grade stays unchanged.
        if(_usableTopKnotCategories == null || !ArrayExtension.isValidIndex(_usableTopKnotCategories,categoryListIndex)){
            return;
        }

        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topknotCategoryInfo = _usableTopKnotCategories[categoryListIndex].topKnotCategoryInfo;
        if(topknotCategoryInfo == null){
            return;
        }


        CharacterDataManager.CategoryTopknotList.TopknotList topknotListData =
            characterDataManager.getCategoryTopKnot(topknotCategoryInfo.categoryId);

        if (topknotListData == null)
        {
            return;
        }

        // Grade情報を上から確認 次回情報取得。
        CharacterDataManager.TopKnotID nextTopknotId = CharacterDataManager.TopKnotID.INVALID_ID;
        TopKnotInfoDataTable.TopKnotInfoData nextTopknotInfo = null;

        // Steps one grade at a time with wrap-around until a usable piece is found. Example: with
        // 3 grades, moving Right from index 2 goes to index 0. If no grade is usable, this loop
        // stops after one full cycle.
        int stepCount = 0;
        do
        {
            // stepCount is compared before it is incremented, so at most length moves happen.
            // Leaving here keeps _currentGradeIndex on the last index tried and notifies nobody.
            if (stepCount++ >= length)
            {
                return;
            }

            _currentGradeIndex += update;
            _currentGradeIndex = MathUtility.repeat(_currentGradeIndex ,0,length);
            nextTopknotId = _topknotIds.getTopknotId(indexToGrade(_currentGradeIndex ));

            // An INVALID ID skips the info lookup, and control goes straight to the loop
            // condition.
            if(nextTopknotId == CharacterDataManager.TopKnotID.INVALID_ID){
                continue;
            }

            nextTopknotInfo = characterDataManager.getTopKnotInfo(nextTopknotId);

        } while ( !characterDataManager.isUsableTopKnot(nextTopknotInfo));

        // The grade index has already moved even when there is no controller to notify.
        if(_topknotDataController == null){
            return;
        }
        
        
        // ViewController情報の更新
        _topknotDataController.changeTopKnotResource(_playerIndex,nextTopknotId);

        setCurrentText(nextTopknotInfo.topKnotName);
    }

    /// <summary>
    /// Loads a category's grade table and restarts at grade 1. ID -1 clears the table, and the same
    /// ID as last time keeps both the table and the current grade.
    /// </summary>
    public void initCategoryTopKnot(int categoryId)
    {
        if (_oldCategoryID == categoryId)
        {
            return;
        }

        _oldCategoryID = categoryId;
        _currentGradeIndex = 0;

        if (categoryId == -1)
        {
            _topknotIds = null;
            return;
        }

        _topknotIds = SingletonBase<CharacterDataManager>.getInstance().getCategoryTopKnot(categoryId);
    }

    /// <summary>
    /// Returns 0 when the array is missing, the slot index is out of range, or the slot has no
    /// category record.
    /// </summary>
    public int getCategoryId()
    {

        if(_usableTopKnotCategories == null){
            return 0;
        }

        int categoryListIndex = getDataIndex();
        if (!ArrayExtension.isValidIndex(_usableTopKnotCategories, categoryListIndex) 
            || _usableTopKnotCategories[categoryListIndex].topKnotCategoryInfo == null)
        {
            return 0;
        }

        return _usableTopKnotCategories[categoryListIndex].topKnotCategoryInfo.categoryId;
    }

    protected override bool attachItemInformation(int index, int buttonIdx)
    {
        SelectionButton target = getButtonComponent(buttonIdx);
        if (null == target)
        {
            return false;
        }

        ListItemBase info = target.buttonInfo;
        if (null == info)
        {
            return false;
        }

        if(_usableTopKnotCategories == null || !ArrayExtension.isValidIndex(_usableTopKnotCategories,index)){
            return false;
        }

        TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData topKnotCategoryInfo = _usableTopKnotCategories[index].topKnotCategoryInfo;
        if (topKnotCategoryInfo == null)
        {
            return false;
        }

        // itemID receives the array index, not the category ID, and only after the entry is
        // checked; setCurrentCategoryText depends on this.
        info.itemID       = index;

        if (null == target.button || null == target.locale)
        {
            return false;
        }
        
        target.button.name = topKnotCategoryInfo.categoryName;
        target.locale.setLocaleString(topKnotCategoryInfo.categoryName, null);

        return true;
    }

    public override int getDataLength()
    {
        if(_usableTopKnotCategories == null){
            return 0;
        }
        return _usableTopKnotCategories.Length;
    }

    /// <summary>
    /// After the base selection handling, previews the newly selected slot's representative piece.
    /// </summary>
    protected override void onSelected(SelectionButton selected,int moveCount){
        base.onSelected(selected,moveCount);
        changeDisplayObject();
    }

    private void changeDisplayObject()
    {
        if(_topknotDataController == null){
            return;
        }

        int categoryListIndex = getDataIndex();
        if(_usableTopKnotCategories == null || !ArrayExtension.isValidIndex(_usableTopKnotCategories,categoryListIndex)){
            return;
        }

        TopKnotCategoryInfo topKnotCategoryInfo = _usableTopKnotCategories[categoryListIndex];
        if(topKnotCategoryInfo.topKnotCategoryInfo == null){
            return;
        }

        // ViewController情報の更新
        _topknotDataController.changeTopKnotResource(_playerIndex,new CharacterDataManager.TopKnotID(){
            contentType = topKnotCategoryInfo.contentType,
            topKnotId   = (ushort)topKnotCategoryInfo.topKnotCategoryInfo.topKnotId,
        });
    }

    private int indexToGrade(int index)
    {
        return index + 1;
    }

    /// <summary>
    /// Example: grade 1 maps to index 0 and grade 3 to index 2.
    /// </summary>
    private int gradeToIndex(int grade)
    {
        return  grade - 1;
    }

    // 使える一番低いグレードのトップノットのチェック
    private bool isUsableLowestGradeTopknot(TopKnotInfoDataTable.TopKnotInfoData topknotListData)
    {
        // True only for grade-1 pieces that CharacterDataManager reports as usable; null counts as
        // unusable.
        return topknotListData != null && topknotListData.gradeId == 1 && SingletonBase<CharacterDataManager>.getInstance().isUsableTopKnot(topknotListData);
    }

    /// <summary>
    /// Keeps the content type beside the category record, because a TopKnotID needs both it and the
    /// record's topKnotId.
    /// </summary>
    private struct TopKnotCategoryInfo
    {
        public TopKnotInfoTypedef.CONTENT_TYPE                contentType         ;         
        public TopKnotCategoryInfoDataTable.TopKnotCategoryInfoData   topKnotCategoryInfo ;
    }
}
