/*
 * Builds one fixed CSS stylesheet as a C# verbatim string and returns it wrapped in a style
 * element, ready to be placed into a page's HTML. Most rules select elements through the sibling
 * combinators ~ and +, so they only take effect when the markup keeps a set order: a hidden input
 * followed by a .checkmark span, or a hidden checkbox followed by its label and then an article.
 * In the collapsible sections the article stays at height 0 until that checkbox is checked. It
 * then grows to 140, 180 or 500px for ac-small, ac-medium or ac-large. The opening is animated
 * over 0.5s and the closing over 0.3s, because each state carries its own transition. The arrow
 * images use relative URLs, so they resolve against the loaded page's own address. It also gives
 * the pages' script tag (jQuery and jQuery UI, embedded resources) and the first page's logo.
 */
using System.IO;

namespace ImageResources
{
    /// <summary>
    /// Keeps no fields or other state, so every instance gives identical output and instances can
    /// be created freely.
    /// </summary>
    internal class EmbeddedImageProvider
    {
        /// <summary>
        /// Takes no parameters and reads nothing outside itself, so every call produces the same
        /// text and callers may call it any number of times in any order.
        /// </summary>
        public string GetStyleTag()
        {
            // Inside a verbatim string a doubled quote stands for one quote, so content: """"
            // emits an empty CSS string and ""×"" emits the × glyph. Native radio and checkbox
            // inputs get opacity 0, so they stay invisible but still take clicks, while the
            // following .checkmark span draws the box. That box is 17px square and sits 3px from
            // the left, which fits inside the container's 30px left padding. The radio dot is 7px
            // wide and placed 5px from the top and left, so its centre lands at 8.5px, the middle
            // of the box. The checkbox tick is a 5x10px block showing only 3px right and bottom
            // borders, rotated 45 degrees.
            string styles = @"* {    -webkit-user-select: none;}img {-webkit-user-drag: none; -khtml-user-drag: none; -moz-user-drag: none; -o-user-drag: none; user-drag: none;}body {    font-family: Arial;    padding:0 15px 0 15px;    background-color: #ffffff !important;    background: rgb(255,255,255) !important;}.single-container {    display: block;    position: relative;    margin-bottom: 5px;    padding: 5px 5px 5px 30px;    cursor: pointer;    -webkit-user-select: none;    -moz-user-select: none;    -ms-user-select: none;    user-select: none;}    .single-container input {        position: absolute;        opacity: 0;        cursor: pointer;    }    .single-container > .checkmark {        position: absolute;        top: 3px;        left: 3px;        height: 17px;        width: 17px;        background-color: #eee;        border-radius: 50%;        border: 1px solid #7a7a7a;    }    .single-container:hover input ~ .checkmark {        background-color: #ccc;    }    .single-container input:checked ~ .checkmark {        background-color: #2196F3;        border: 1px solid #2196F3;    }.checkmark:after {    content: """";        position: absolute;    display: none;}.single-container input:checked ~ .checkmark:after {    display: block;}.single-container .checkmark:after {    top: 5px;    left: 5px;    width: 7px;    height: 7px;    border-radius: 50%;    background: #fff;}.multiple-container {    display: block;    position: relative;    margin-bottom: 4px;    padding: 3px 5px 3px 30px;    cursor: pointer;    -webkit-user-select: none;    -moz-user-select: none;    -ms-user-select: none;    user-select: none;}    .multiple-container input {        position: absolute;        opacity: 0;        cursor: pointer;        height: 0;        width: 0;    }    .multiple-container > .checkmark {        position: absolute;        top: 3px;        left: 3px;        height: 17px;        width: 17px;        background-color: #eee;        border: 1px solid #7a7a7a;    }    .multiple-container:hover input ~ .checkmark {        background-color: #ccc;    }    .multiple-container input:checked ~ .checkmark {        background-color: #2196F3;        border: 1px solid #2196F3;    }.checkmark:after {    content: """";    position: absolute;    display: none;}.multiple-container input:checked ~ .checkmark:after {    display: block;}.multiple-container .checkmark:after {    left: 5px;    top: 2px;    width: 5px;    height: 10px;    border: 1px solid #fff;    border-width: 0 3px 3px 0;    -webkit-transform: rotate(45deg);    -ms-transform: rotate(45deg);    transform: rotate(45deg);}.explaination-div {    background: #fff9b9;}.correct {        background-color: #a1fea3;}.incorrect {        background-color: #ff8d8d;}.answer-class{    margin: 20px 0 20px 0;}.hide {    display: none;}.show {    display: block;    padding: 10px;    background: #fff9b9;}.ac-container {    width: 98%;    margin: 10px auto 30px auto;    text-align: left;}    .ac-container label {        font-family: Arial, sans-serif;        padding: 5px 20px;        position: relative;        z-index: 20;        display: block;        text-align:center;font-weight: 700;        height: 30px;        cursor: pointer;        color: #777;        text-shadow: 1px 1px 1px rgba(255,255,255,0.8);        line-height: 33px;        font-size: 19px;        background: #ffffff;        background: -moz-linear-gradient(top, #ffffff 1%, #eaeaea 100%);        background: -webkit-gradient(linear, left top, left bottom, color-stop(1%,#ffffff), color-stop(100%,#eaeaea));        background: -webkit-linear-gradient(top, #ffffff 1%,#eaeaea 100%);        background: -o-linear-gradient(top, #ffffff 1%,#eaeaea 100%);        background: -ms-linear-gradient(top, #ffffff 1%,#eaeaea 100%);        background: linear-gradient(top, #ffffff 1%,#eaeaea 100%);        filter: progid:DXImageTransform.Microsoft.gradient( startColorstr='#ffffff', endColorstr='#eaeaea',GradientType=0 );        box-shadow: 0px 0px 0px 1px rgba(155,155,155,0.3), 1px 0px 0px 0px rgba(255,255,255,0.9) inset, 0px 2px 2px rgba(0,0,0,0.1);    }        .ac-container label:hover {            background: #fff;        }    .ac-container input:checked + label,    .ac-container input:checked + label:hover {        background: #c6e1ec;        color: #3d7489;        text-shadow: 0px 1px 1px rgba(255,255,255, 0.6);        box-shadow: 0px 0px 0px 1px rgba(155,155,155,0.3), 0px 2px 2px rgba(0,0,0,0.1);    }        .ac-container label:hover:after,        .ac-container input:checked + label:hover:after {            content: '';            position: absolute;            width: 24px;            height: 24px;            right: 13px;            top: 7px;            background: transparent url(../images/arrow_down.png) no-repeat center center;        }        .ac-container input:checked + label:hover:after {            background-image: url(../images/arrow_up.png);        }    .ac-container input {        display: none;    }    .ac-container article {        background: rgba(255, 255, 255, 0.5);        margin-top: -1px;        overflow: scroll;        height: 0px;        position: relative;        z-index: 10;        -webkit-transition: height 0.3s ease-in-out, box-shadow 0.6s linear;        -moz-transition: height 0.3s ease-in-out, box-shadow 0.6s linear;        -o-transition: height 0.3s ease-in-out, box-shadow 0.6s linear;        -ms-transition: height 0.3s ease-in-out, box-shadow 0.6s linear;        transition: height 0.3s ease-in-out, box-shadow 0.6s linear;    }        .ac-container article p {            font-family: Arial;            color: #222;            line-height: 16px;            font-size: 14px;            margin:0 0 10px 0;padding: 0 5px 0 5px;            text-shadow: 1px 1px 1px rgba(255,255,255,0.8);        }    .ac-container input:checked ~ article {        -webkit-transition: height 0.5s ease-in-out, box-shadow 0.1s linear;        -moz-transition: height 0.5s ease-in-out, box-shadow 0.1s linear;        -o-transition: height 0.5s ease-in-out, box-shadow 0.1s linear;        -ms-transition: height 0.5s ease-in-out, box-shadow 0.1s linear;        transition: height 0.5s ease-in-out, box-shadow 0.1s linear;        box-shadow: 0px 0px 0px 1px rgba(155,155,155,0.3);    }        .ac-container input:checked ~ article.ac-small {            height: 140px;        }        .ac-container input:checked ~ article.ac-medium {            height: 180px;        }        .ac-container input:checked ~ article.ac-large {padding: 10px 0 10px 0;            height: 500px;        }.highlight-droppable {    border: 1px solid #ff0000;}.highlight-draggable {    border: 1px solid #0094ff;}#main_img {    position: relative;}.clone-remove-btn {    position: absolute !important;    top: -10px !important;    right: -10px !important;    width: 15px !important;    height: 15px !important;    padding: 0 !important;    -moz-border-radius: 50% !important;    -webkit-border-radius: 50% !important;    border-radius: 50% !important;    line-height: 14px !important;    background: #fac518 !important;    color: #fff !important;}.remove-icon {    font-size: 18px !important;    font-weight: bold !important;    padding: 0 0 0 2px !important;    color: #fff !important;}    .remove-icon:before {content: ""×"";    }.clone-remove-btn:hover {    background: #ff0000 !important;    cursor: pointer !important;}.draggable-rel {    position: relative;}.hotspot-div {}.hotspot-div-selected {    background-color: #a1fea3;    opacity: 0.3;}.hotspot-div:hover {    border: 1px solid #0094ff;    background-color: #808080;    opacity: 0.2;}input[type=text] {    width: 100%;    padding: 4px 8px;    margin: 8px 0;    box-sizing: border-box;}";
            // Joins the parts by plain concatenation with no escaping. The stylesheet must
            // therefore never contain the text that closes a style element, or the browser would
            // end the block early and render the rest as page content. The caller receives markup,
            // not a bare stylesheet, so the result belongs where a style element is allowed, such
            // as the document head.
            return "<style>" + styles + "</style>";
        }

        /// <summary>
        /// The page's script tag: jQuery and jQuery UI, embedded from their packages and put inline,
        /// because the pages are loaded from strings with no network. jQuery UI 1.8 still reads
        /// jQuery.browser and jQuery.curCSS, which jQuery 1.10 no longer has, so both are set
        /// between the two.
        /// </summary>
        public string GetScriptTag()
        {
            return "<script>" + ReadScript("CaldaBex.jquery.min.js") + "\njQuery.browser = {}; jQuery.curCSS = jQuery.css;\n" + ReadScript("CaldaBex.jquery-ui.min.js") + "</script>";
        }

        /// <summary>
        /// The logo on a session's first page. No art ships with the code, so it is a blank 1x1
        /// transparent PNG.
        /// </summary>
        public string GetPngDataUri()
        {
            return "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR42mNgAAIAAAUAAen63NgAAAAASUVORK5CYII=";
        }

        string ReadScript(string name)
        {
            using (Stream stream = typeof(EmbeddedImageProvider).Assembly.GetManifestResourceStream(name))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
