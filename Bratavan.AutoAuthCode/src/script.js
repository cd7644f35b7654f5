// Live check of the verification code: asks the page whether the typed text matches, keeps the
// answer in ___IsValidate for the submit check and shows the checking, right or wrong image.
var ___IsValidate = false;
var ___validateCount = 0;

function GetIsValidate(text) {
    var images = document.getElementById('___authStr').getElementsByTagName('img');
    var count = ++___validateCount;
    var request = new XMLHttpRequest();
    images[0].style.display = '';
    images[1].style.display = 'none';
    images[2].style.display = 'none';
    request.onreadystatechange = function () {
        if (request.readyState != 4 || count != ___validateCount) return;
        ___IsValidate = request.status == 200 && request.responseText == 'True';
        images[0].style.display = 'none';
        images[___IsValidate ? 1 : 2].style.display = '';
    };
    request.open('GET', '?___command=GetIsValidate&___param=' + encodeURIComponent(text) + '&___clientRandom=' + Math.random(), true);
    request.send(null);
}
